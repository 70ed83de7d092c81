/*
 * Tests the FennoRel.Update package wrappers. They open Silverlight, WebAccess and version 9
 * packages from zips or folders, rewrite their configuration files, and download packages.
 * Zip-based wrappers extract into fixed folders under the temp path, so the tests delete those
 * folders in finally blocks. Download tests point WebRequest.DefaultWebProxy at a LocalHttpServer
 * that always answers 404. An HTTPS request through a proxy starts with CONNECT host:443, so the
 * first recorded request shows the scheme and host a wrapper used, with no outside connection
 * made.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Xml;
using FennoRel;
using FennoRel.Update;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Backend.Tests.FennoRel
{
    public class SilverlightWrapperTests
    {
        /// <summary>
        /// The Silverlight checks compare the stored value with this string after it is normalised
        /// by SqlConnectionStringBuilder.
        /// </summary>
        private const string ConnectionString = "Data Source=sql01;Initial Catalog=FennoRel;User ID=fr;Password=p4ss";

        /// <summary>
        /// Both appSettings flags start as false and the connection string as a placeholder, so
        /// every change the wrapper makes shows up as a new value. The systemWeb argument lets one
        /// test tell two config files apart.
        /// </summary>
        private static string WebConfig(string systemWeb)
        {
            return "<?xml version='1.0'?><configuration><appSettings>" +
                "<add key='SilverlightCDN' value='false' /><add key='ConfiguredForHTTPS' value='false' /></appSettings>" +
                "<connectionStrings><add name='FennoRel' connectionString='Data Source=old' /></connectionStrings>" +
                "<system.web>" + systemWeb + "</system.web></configuration>";
        }

        private static XmlDocument Load(string file)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }

        [Fact]
        public void ZipPackage_GetsConnectionStringMachineKeyCdnAndSsl()
        {
            // The wrapper extracts zips into this fixed folder rather than a TempFolder, so it is
            // removed separately in finally.
            string extracted = Path.Combine(Path.GetTempPath(), "Silverlight");
            using (var folder = new TempFolder())
            {
                string zip = folder.WriteZip("silverlight.zip", "web.config", WebConfig("<compilation debug='false' />"), "ClientBin/app.xap", "xap");
                try
                {
                    var wrapper = new SilverlightWrapper(zip);
                    wrapper.SetConnectionString(ConnectionString, false);
                    wrapper.SetMachineKey();
                    wrapper.EnableCDN();
                    wrapper.SetClientSSLForReverseProxy();

                    Assert.Equal(extracted, wrapper.FolderName);
                    Assert.True(File.Exists(Path.Combine(extracted, "ClientBin/app.xap")));
                    XmlDocument doc = Load(Path.Combine(extracted, "web.config"));
                    // The stored value must be the builder's normalised form of the connection
                    // string, not the input text.
                    Assert.Equal(new SqlConnectionStringBuilder(ConnectionString).ConnectionString,
                        doc.SelectSingleNode("/configuration/connectionStrings/add/@connectionString").Value);
                    // The keys must be upper-case hex, 48 digits (24 bytes) for decryption and 128
                    // digits (64 bytes) for validation.
                    Assert.Matches("^[0-9A-F]{48}$", doc.SelectSingleNode("//machineKey/@decryptionKey").Value);
                    Assert.Matches("^[0-9A-F]{128}$", doc.SelectSingleNode("//machineKey/@validationKey").Value);
                    // EnableCDN and SetClientSSLForReverseProxy each turn one appSettings flag
                    // from "false" to "true".
                    Assert.Equal("true", doc.SelectSingleNode("//add[@key='SilverlightCDN']/@value").Value);
                    Assert.Equal("true", doc.SelectSingleNode("//add[@key='ConfiguredForHTTPS']/@value").Value);
                }
                finally
                {
                    FileHandling.DeleteDirectoryWithContend(extracted);
                }
            }
        }

        [Fact]
        public void SetConnectionString_WithSslWritesWebConfigFromSslConfig()
        {
            using (var site = new TempFolder())
            {
                site.WriteFile("web.config", WebConfig(string.Empty));
                site.WriteFile("Web_With_SSL.config", WebConfig("<httpCookies requireSSL='true' />"));

                // With the SSL flag set, web.config is replaced by the content of
                // Web_With_SSL.config before the connection string is written. The httpCookies
                // element, present only in the SSL file, proves it.
                new SilverlightWrapper(site.Path, false).SetConnectionString(ConnectionString, true);

                XmlDocument doc = Load(site.Combine("web.config"));
                Assert.NotNull(doc.SelectSingleNode("//httpCookies[@requireSSL='true']"));
                Assert.Contains("Initial Catalog=FennoRel", doc.SelectSingleNode("//connectionStrings/add/@connectionString").Value);
            }
        }

        [Theory]
        [InlineData("SetConnectionString")]
        [InlineData("SetConnectionStringWithSsl")]
        [InlineData("SetMachineKey")]
        [InlineData("EnableCDN")]
        [InlineData("SetClientSSLForReverseProxy")]
        public void ConfigChanges_FailWithoutConfigFile(string change)
        {
            using (var site = new TempFolder())
            {
                // The SSL variant gets a web.config, yet it still fails. So the same message
                // appears when only Web_With_SSL.config is missing.
                if (change == "SetConnectionStringWithSsl")
                {
                    site.WriteFile("web.config", WebConfig(string.Empty));
                }
                var wrapper = new SilverlightWrapper(site.Path, false);
                var changes = new Dictionary<string, Action>
                {
                    { "SetConnectionString", () => wrapper.SetConnectionString(ConnectionString, false) },
                    { "SetConnectionStringWithSsl", () => wrapper.SetConnectionString(ConnectionString, true) },
                    { "SetMachineKey", wrapper.SetMachineKey },
                    { "EnableCDN", wrapper.EnableCDN },
                    { "SetClientSSLForReverseProxy", wrapper.SetClientSSLForReverseProxy }
                };

                // Assert.Throws requires exactly System.Exception, not a subclass.
                var error = Assert.Throws<Exception>(changes[change]);
                Assert.Equal("Could not find web.config.", error.Message);
            }
        }
    }

    public class WebAccessWrapperTests
    {
        /// <summary>
        /// An ASP file whose cnStr line the wrapper replaces, with CRLF line endings.
        /// </summary>
        private const string Asp = "<%\r\nDim cnStr\r\ncnStr = GConnString\r\n%>";

        /// <summary>
        /// A SQL login becomes User ID and password after the SQLOLEDB provider. Integrated
        /// security becomes Trusted_Connection=True. Initial Catalog then Data Source follow in
        /// both cases. The second case nests the files in a folder inside the zip.
        /// </summary>
        [Theory]
        [InlineData("", "Data Source=sql01;Initial Catalog=FennoRel;User ID=fr;Password=p4ss",
            "cnStr = \"Provider=SQLOLEDB.1;Persist Security Info=False;User ID=fr;password=p4ss;Initial Catalog=FennoRel;Data Source=sql01\"")]
        [InlineData("webaccess_9/", "Data Source=sql01;Initial Catalog=FennoRel;Integrated Security=True",
            "cnStr = \"Provider=SQLOLEDB.1;Persist Security Info=False;Trusted_Connection=True;Initial Catalog=FennoRel;Data Source=sql01\"")]
        public void ZipPackage_GetsConnectionStringInCnstrAsp(string zipFolder, string connectionString, string expectedLine)
        {
            string extracted = Path.Combine(Path.GetTempPath(), "WebAccess");
            using (var folder = new TempFolder())
            {
                // The zip holds cnstrNew.asp, but the result is read from cnstr.asp, so the
                // wrapper writes the filled-in copy under that name.
                string zip = folder.WriteZip("webaccess.zip", zipFolder + "wbinet/cnstrNew.asp", Asp, zipFolder + "default.asp", "home");
                try
                {
                    var wrapper = new WebAccessWrapper(zip);
                    wrapper.SetConnectionString(connectionString);

                    // FolderName is the folder that holds wbinet. That is the extract root, or the
                    // folder inside the zip when there is one, for example "webaccess_9".
                    Assert.Equal(Path.Combine(extracted, zipFolder.TrimEnd('/')), wrapper.FolderName);
                    string[] lines = File.ReadAllLines(Path.Combine(wrapper.FolderName, "wbinet/cnstr.asp"));
                    Assert.Equal(new[] { "<%", "Dim cnStr", expectedLine, "%>" }, lines);
                }
                finally
                {
                    FileHandling.DeleteDirectoryWithContend(extracted);
                }
            }
        }

        [Fact]
        public void ZipPackage_WithoutWbinetIsRejected()
        {
            using (var folder = new TempFolder())
            {
                string zip = folder.WriteZip("webaccess.zip", "site/default.asp", "home");
                try
                {
                    // A zip without a wbinet folder is refused by the constructor with the
                    // wrapper's own nested exception type.
                    var error = Assert.Throws<WebAccessWrapper.WebAccessWrapperOpenExecption>(() => new WebAccessWrapper(zip));
                    Assert.Equal("Not a valid Zip File", error.Message);
                }
                finally
                {
                    // The fixed extract folder is cleared whether or not the rejected zip left
                    // files there.
                    FileHandling.DeleteDirectoryWithContend(Path.Combine(Path.GetTempPath(), "WebAccess"));
                }
            }
        }
    }

    [Collection("LocalHttp")]
    public class FennoRelV9PackageWrapperTests
    {
        [Fact]
        public void ExtractTo_CopiesCachedPackageAndSetsConnectionString()
        {
            using (var cache = new TempFolder())
            using (var site = new TempFolder())
            {
                // The cache file is named by the version followed by "_fennorelv9.zip". Because
                // this zip is already cached, no download is attempted.
                cache.WriteZip("1.2.3.4_fennorelv9.zip", "index.html", "new", "api/Web.config",
                    "<configuration><connectionStrings><add name='FennoRel' connectionString='old' /></connectionStrings></configuration>");
                site.WriteFile("index.html", "old");
                site.WriteFile("keep.txt", "kept");
                const string connectionString = "Data Source=sql01;Initial Catalog=FennoRel;Integrated Security=True";

                // ExtractTo overwrites files in the site but leaves other files alone. It then
                // writes the connection string into api/Web.config.
                new FennoRelV9PackageWrapper(new Version(1, 2, 3, 4), cache.Path).ExtractTo(site.Path, connectionString);

                Assert.Equal("new", File.ReadAllText(site.Combine("index.html")));
                Assert.Equal("kept", File.ReadAllText(site.Combine("keep.txt")));
                var doc = new XmlDocument();
                doc.Load(site.Combine("api/Web.config"));
                // The connection string is stored exactly as given.
                Assert.Equal(connectionString, doc.SelectSingleNode("//add/@connectionString").Value);
            }
        }

        [Fact]
        public void Constructor_FailsWhenPackageIsNotCachedAndCannotBeDownloaded()
        {
            // As the proxy, the server refuses the CONNECT with 404, so the download fails.
            using (var server = new LocalHttpServer(r => new HttpReply { Status = 404 }))
            using (var folder = new TempFolder())
            {
                IWebProxy saved = WebRequest.DefaultWebProxy;
                WebRequest.DefaultWebProxy = new WebProxy(server.Url);
                try
                {
                    var error = Assert.Throws<Exception>(() => new FennoRelV9PackageWrapper(new Version(9, 5, 12, 7), folder.Combine("cache")));

                    Assert.Equal("Could not download file from: https://update.example/905012/fennorelv9_7.zip", error.Message);
                    // The cache folder is created even when the download fails.
                    Assert.True(Directory.Exists(folder.Combine("cache")));
                }
                finally
                {
                    WebRequest.DefaultWebProxy = saved;
                }
            }
        }
    }

    [Collection("LocalHttp")]
    public class UpdateDownloadTests
    {
        /// <summary>
        /// Runs the action with a local server as the proxy that answers every request with 404, and
        /// returns what the server was asked.
        /// </summary>
        private static List<HttpRequestRecord> ThroughRefusingProxy(Action action)
        {
            using (var server = new LocalHttpServer(r => new HttpReply { Status = 404 }))
            {
                IWebProxy saved = WebRequest.DefaultWebProxy;
                WebRequest.DefaultWebProxy = new WebProxy(server.Url);
                try
                {
                    // The action is expected to wrap its own Assert.Throws, so the proxy is
                    // restored in every case.
                    action();
                }
                finally
                {
                    WebRequest.DefaultWebProxy = saved;
                }
                return server.Requests;
            }
        }

        [Theory]
        [InlineData("patch", "update.vendor.example:443")]
        [InlineData("staticdata", "update.vendor.example:443")]
        [InlineData("updatepackage", "update.vendor.example:443")]
        [InlineData("packlist", "update.vendor.example:443")]
        [InlineData("frontend", "update.vendor.example:443")]
        [InlineData("silverlight", "update.vendor.example:443")]
        [InlineData("webaccess", "update.example:443")]
        [InlineData("v9", "update.example:443")]
        public void Packages_AreDownloadedOverHttps(string package, string host)
        {
            // Each entry opens a package by number or version alone, with no cached file, so each
            // one has to download.
            var open = new Dictionary<string, Action>
            {
                { "patch", () => new PatchWrapper(900, 1) },
                { "staticdata", () => new StaticDataWrapper(900, 1) },
                { "updatepackage", () => new UpdatePackageWrapper(900, 1) },
                { "packlist", () => new UpdatePackListWrapper() },
                { "frontend", () => new FrontendWrapper(7044) },
                { "silverlight", () => new SilverlightWrapper(900) },
                { "webaccess", () => new WebAccessWrapper(7044) },
                { "v9", () => new FennoRelV9PackageWrapper(new Version(9, 5, 12, 7)) }
            };

            // ThrowsAny is used because the wrappers fail with different exception types once the
            // proxy refuses.
            var requests = ThroughRefusingProxy(() => Assert.ThrowsAny<Exception>(open[package]));

            // A CONNECT to port 443 shows the request was HTTPS. The proxy's 404 ends it before
            // any TLS starts.
            Assert.Equal("CONNECT", requests[0].Method);
            Assert.Equal(host, requests[0].Target);
        }

        [Fact]
        public void SilverlightWrapper_DoesNotTakeCachedZipOfAnotherVersionWithTheSameRevision()
        {
            using (var cache = new TempFolder())
            {
                cache.WriteZip("silverlight_1.zip", "web.config", "<configuration />");
                cache.WriteZip("silverlight_8.2.68.1.zip", "web.config", "<configuration />");

                Exception error = null;
                ThroughRefusingProxy(() => error = Assert.Throws<Exception>(() => new SilverlightWrapper(new Version(8, 2, 69, 1), cache.Path)));

                Assert.Equal("Could not download file from: https://update.vendor.example/802069/silverlight_8.2.69.1.zip", error.Message);
            }
        }

        [Fact]
        public void UpdatePackListWrapper_FailsWhenPackListCannotBeDownloaded()
        {
            using (var server = new LocalHttpServer(r => new HttpReply { Status = 404 }))
            {
                // Here the server is contacted directly through an explicit Uri, not used as a
                // proxy.
                var url = new Uri(server.Url + "packlist.zip");

                var error = Assert.Throws<Exception>(() => new UpdatePackListWrapper(url));

                // The message contains the AbsoluteUri of the Uri passed to the constructor.
                Assert.Equal("Could not download file from: " + url.AbsoluteUri, error.Message);
            }
        }
    }

    public class UpdatePackListWrapperTests
    {
        /// <summary>
        /// A pack list that is a zip holding packlist.wb is read through Jet (OleDb), which Mono
        /// lacks: its OleDbConnection even throws from its finalizer. So only the error on a
        /// file that is not a pack list zip runs here.
        /// </summary>
        [Fact]
        public void Constructor_RejectsFileThatIsNotAPackListZip()
        {
            using (var folder = new TempFolder())
            {
                // A text file with a .zip name makes SharpZipLib raise a ZipException or one of
                // its subclasses, which ThrowsAny accepts.
                string file = folder.WriteFile("packlist.zip", "not a zip");

                Assert.ThrowsAny<ZipException>(() => new UpdatePackListWrapper(file));
            }
        }
    }
}
