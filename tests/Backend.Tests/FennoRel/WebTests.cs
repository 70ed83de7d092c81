/*
 * Runs the static `Web` helpers against a local HTTP server with fixed answers per path. Any path
 * it doesn't know gets a 404, which drives the failure cases. xUnit creates a new class instance
 * for each test, so each test gets its own server, and `Dispose` shuts it down. The shared
 * "LocalHttp" collection keeps these tests from running in parallel with the other local-server
 * tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using FennoRel;
using Xunit;

namespace Backend.Tests.FennoRel
{
    [Collection("LocalHttp")]
    public class WebTests : IDisposable
    {
        private readonly LocalHttpServer server = new LocalHttpServer(Answer);

        /// <summary>
        /// Maps each request path to a canned reply. Unknown paths, such as the missing file or
        /// page in the theories below, get status 404.
        /// </summary>
        private static HttpReply Answer(HttpRequestRecord request)
        {
            switch (request.Path)
            {
                case "/files/data.txt":
                    return new HttpReply { Body = "payload 1" };
                case "/index.html":
                    return new HttpReply { ContentType = "text/html", Body = "<html><body>FennoRel</body></html>" };
                case "/917/frontend_version.txt":
                    return new HttpReply { Body = "9.17.3\r\n" };
                default:
                    return new HttpReply { Status = 404, Body = "not found" };
            }
        }

        public void Dispose()
        {
            server.Dispose();
        }

        [Theory]
        [InlineData("files/data.txt", true)]
        [InlineData("files/missing.txt", false)]
        public void DownloadFile_SavesServedFileOrReturnsFalse(string path, bool expected)
        {
            using (var folder = new TempFolder())
            {
                string target = folder.Combine("data.txt");

                // The missing path gets a 404, for which the helper must return false instead of
                // throwing.
                Assert.Equal(expected, Web.DownloadFile(server.Url + path, target));
                if (expected)
                {
                    Assert.Equal("payload 1", File.ReadAllText(target));
                }
            }
        }

        [Theory]
        [InlineData("index.html", "<html><body>FennoRel</body></html>")]
        [InlineData("nothing.html", "")]
        public void GetWebSiteHtml_ReturnsPageOrEmptyOnError(string path, string expected)
        {
            // "nothing.html" hits the 404 branch, and the helper is expected to turn that error
            // into an empty string.
            Assert.Equal(expected, Web.GetWebSiteHtml(server.Url + path));
        }

        [Theory]
        [InlineData(917, 17)]
        [InlineData(919, 0)]
        public void GetMaxPatchNo_ReadsPatchFromVersionFileOfBuild(int buildNo, int expected)
        {
            // `GetMaxPatchNo` builds its own URL from the build number. Making the local server
            // the default proxy routes that request here without changing the helper.
            IWebProxy saved = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy(server.Url);
            try
            {
                // Build 917 is served the body "9.17.3" and is expected to yield 17. Build 919
                // gets a 404 and is expected to yield 0.
                Assert.Equal(expected, Web.GetMaxPatchNo(buildNo));
            }
            finally
            {
                // The proxy is restored in `finally`, so a failed assertion does not leave later
                // tests sending requests through this server.
                WebRequest.DefaultWebProxy = saved;
            }

            // Through a proxy, the request target is the full absolute URL, which shows which
            // address the helper built for this build number.
            HttpRequestRecord request = server.Requests.Last();
            Assert.Equal("http://www.update.example/" + buildNo + "/frontend_version.txt", request.Target);
        }
    }
}
