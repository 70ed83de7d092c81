/*
 * Checks that the generated version-reporting client sends a SOAP call and that the cookie
 * behavior carries a session cookie between calls. A local HTTP server records each request and
 * answers with a canned reply. Only the first reply sets a cookie, so the cookie on the second
 * request can only come from the client side.
 */
using System;
using System.ServiceModel;
using FennoRel.VersionReporting;
using FennoRel.WCF;
using Xunit;

namespace Backend.Tests.FennoRel
{
    [Collection("LocalHttp")]
    public class VersionReportingTests
    {
        /// <summary>
        /// An empty response element inside a minimal SOAP envelope, for the client to parse as the
        /// reply to each call.
        /// </summary>
        private const string SoapReply =
            "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
            "<ReportVersionResponse xmlns=\"http://tempuri.org/\" /></s:Body></s:Envelope>";

        [Fact]
        public void ReportVersion_SendsSoapCallAndCarriesCookieOfFirstReplyToNextCall()
        {
            // A fresh random session id, so the final assertion cannot match a cookie value left
            // over from another run.
            string session = Guid.NewGuid().ToString("N");
            int calls = 0;
            using (var server = new LocalHttpServer(request =>
            {
                var reply = new HttpReply { ContentType = "text/xml; charset=utf-8", Body = SoapReply };
                // `calls++ == 0` is true only for the first request, so only the first reply
                // carries Set-Cookie.
                if (calls++ == 0)
                {
                    reply.Headers["Set-Cookie"] = "ASP.NET_SessionId=" + session + "; path=/; HttpOnly";
                }
                return reply;
            }))
            {
                var client = new VersionReportingClient(new BasicHttpBinding(), new EndpointAddress(server.Url + "VersionReporting.svc"));
                // The behavior must be added before the first call so that it sees the first
                // reply's cookie.
                client.Endpoint.Behaviors.Add(new CookieManagerEndpointBehavior());

                client.ReportVersion(9, 17, 3, 1, "KEY-1", "Customer", true, "FennoRel", "sql01", "web01");
                client.ReportVersion(9, 17, 3, 2, "KEY-1", "Customer", true, "FennoRel", "sql01", "web01");
                client.Close();

                Assert.Equal(2, server.Requests.Count);
                HttpRequestRecord first = server.Requests[0];
                Assert.Equal("/VersionReporting.svc", first.Path);
                Assert.Equal("\"http://tempuri.org/IVersionReporting/ReportVersion\"", first.Headers["SOAPAction"]);
                Assert.Contains("<majorVersion>9</majorVersion>", first.Body);
                Assert.Contains("<licenseKey>KEY-1</licenseKey>", first.Body);
                Assert.Contains("<isProduction>true</isProduction>", first.Body);
                // The second request was answered without a cookie, so this value must come from
                // the stored first reply.
                Assert.Contains("ASP.NET_SessionId=" + session, server.Requests[1].Headers["Cookie"]);
            }
        }
    }
}
