/*
 * Gets a web access package from a build-numbered URL, a given URL, a local zip, or a folder that
 * is already unpacked. It records in FolderName the folder that holds the wbinet directory. Zips
 * are unpacked into a fixed WebAccess folder under the temp path, which is wiped first, so only
 * the latest package is kept there. SetConnectionString then turns a SqlClient connection string
 * into an SQLOLEDB one and writes it into wbinet\cnstr.asp, with wbinet\cnstrNew.asp as the
 * template. It relies on FolderName having been set by a constructor.
 */
using log4net;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.Common;
using System.Text;

namespace FennoRel.Update
{
    public class WebAccessWrapper
    {
        /// <summary>
        /// Raised when the download fails, or when the zip has no wbinet folder either at its root
        /// or in the first subfolder returned.
        /// </summary>
        public class WebAccessWrapperOpenExecption : Exception
        {
            public WebAccessWrapperOpenExecption()
                : base()
            { }

            public WebAccessWrapperOpenExecption(string message)
                : base(message)
            { }

            public WebAccessWrapperOpenExecption(string message, Exception innerException)
                : base(message, innerException)
            { }

            protected WebAccessWrapperOpenExecption(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            { }
        }


        private static readonly ILog log = LogManager.GetLogger(typeof(WebAccessWrapper));
        private const string DefaultURL = "https://update.example/{0}/webaccess.zip";
        private const string DefaultZipName = "webaccess.zip";
        public string FolderName { get; set; }

        public WebAccessWrapper(int BuildNo)
            : this(new Uri(string.Format(DefaultURL, BuildNo)))
        {
        }

        public WebAccessWrapper(Uri url)
        {
            log.DebugFormat("Downloading webaccess from: {0}", url);
            // The download goes to a fixed temp name, so each later download overwrites it.
            string localName = Path.Combine(Path.GetTempPath(), DefaultZipName);
            if (!Web.DownloadFile(url.AbsoluteUri, localName))
            {
                throw new WebAccessWrapperOpenExecption(string.Format("Could not download file from: {0}", url.AbsoluteUri));
            }

            WebAccessWrapperPrivate(localName, true);
        }

        /// <summary>
        /// With isZip false, path is taken as the unpacked folder itself, and no check for wbinet
        /// is made.
        /// </summary>
        public WebAccessWrapper(string path, bool isZip = true)
        {
            log.DebugFormat("Getting web access from path: {0} IsZip: {1}", path, isZip);
            WebAccessWrapperPrivate(path, isZip);
        }

        private void WebAccessWrapperPrivate(string path, bool isZip)
        {
            if (isZip)
            {
                string extractedPath = Path.Combine(Path.GetTempPath(), "WebAccess");

                if (Directory.Exists(extractedPath))
                {
                    FileHandling.DeleteDirectoryWithContend(extractedPath);
                }

                Directory.CreateDirectory(extractedPath);
                FastZip fZip = new FastZip();
                fZip.ExtractZip(path, extractedPath, String.Empty);

                // Accepts a zip with wbinet at its root or inside the first subfolder returned;
                // e.g. a zip holding webaccess\wbinet gives FolderName =
                // <temp>\WebAccess\webaccess.
                if (Directory.Exists(Path.Combine(extractedPath, @"wbinet")))
                {
                    FolderName = extractedPath;
                    return;
                }
                else if (Directory.GetDirectories(extractedPath).Length > 0 && Directory.Exists(Path.Combine(Directory.GetDirectories(extractedPath)[0], @"wbinet")))
                {
                    FolderName = Directory.GetDirectories(extractedPath)[0];
                    return;
                }
                throw new WebAccessWrapperOpenExecption("Not a valid Zip File");
            }
            else
                FolderName = path;

        }


        public void SetConnectionString(string connectionString)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);

            string newConnectionString = string.Empty;
            // Integrated security gives Trusted_Connection=True; otherwise the user id and
            // password are written into the string.
            if (!builder.IntegratedSecurity)
            {
                StringBuilder password = new StringBuilder();
                // AppendKeyValuePair quotes the password as connection-string syntax requires, so
                // a value containing ; stays a single pair.
                DbConnectionStringBuilder.AppendKeyValuePair(password, "password", builder.Password);
                newConnectionString = string.Format("Provider=SQLOLEDB.1;Persist Security Info=False;User ID={0};{1};Initial Catalog={2};Data Source={3}",
                    builder.UserID,
                    password,
                    builder.InitialCatalog,
                    builder.DataSource);
            }
            else
            {
                newConnectionString = string.Format("Provider=SQLOLEDB.1;Persist Security Info=False;Trusted_Connection=True;Initial Catalog={0};Data Source={1}",
                    builder.InitialCatalog,
                    builder.DataSource);
            }

            
            string cnStr = File.ReadAllText(Path.Combine(FolderName, @"wbinet\cnstrNew.asp"));
            // The template must contain the exact text cnStr = GConnString, which is replaced by a
            // quoted literal with inner double quotes doubled as VBScript needs; without that text
            // the template is copied unchanged.
            cnStr = cnStr.Replace("cnStr = GConnString", String.Format( "cnStr = \"{0}\"", newConnectionString.Replace("\"", "\"\"")));
            File.WriteAllText(Path.Combine(FolderName, @"wbinet\cnstr.asp"), cnStr);
        }
    }
}
