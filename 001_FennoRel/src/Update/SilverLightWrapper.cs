/*
 * Prepares a web application folder from a zip archive and edits its web.config. The archive comes
 * from a download, from a cache folder keyed by version, or from a given path. A zip is unpacked
 * into a fresh Silverlight folder under the temp path, and FolderName then points there. Each
 * config method loads, changes and saves the file on its own. If useSSL is set,
 * SetConnectionString writes the edited SSL template over web.config, so edits made earlier by the
 * other methods do not survive it.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using FennoRel.SQL;
using FennoRel;
using log4net;

namespace FennoRel.Update
{
    public class SilverlightWrapper
    {
        const string DefaultURL = "https://update.vendor.example/{0}/silverlight.zip";
        const string DefaultURLWithPatch = "https://update.vendor.example/{0}{1:00}{2:000}/silverlight_{3}.zip";
        const string DefaultZipName = @"silverlight.zip";

        /// <summary>
        /// Folder that holds the unpacked application; every config method reads and writes
        /// web.config here.
        /// </summary>
        public string FolderName { get; set; }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(
            typeof(SilverlightWrapper));

        public SilverlightWrapper(int BuildNo)
            :this(new Uri(string.Format(DefaultURL ,BuildNo)), null, null)
        { }

        /// <summary>
        /// The cache file name contains the full version string, so each version keeps its own
        /// cached zip.
        /// </summary>
        public SilverlightWrapper(Version version, string cacheFolder)
            : this(new Uri(string.Format(DefaultURLWithPatch, version.Major, version.Minor, version.Build, version.ToString())), 
                        cacheFolder, 
                        string.Format("silverlight_{0}.zip", version))
        { }

        public SilverlightWrapper(Uri url, string cacheFolder = null, string silverlightZipName = null)
        {
            log.DebugFormat("Downloading silverlight from: {0}",url);
            string TempFile = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(),
                DefaultZipName);

            // With a cache folder, the zip is kept there under silverlightZipName and downloaded
            // only when absent, so a later run for the same version reuses it. silverlightZipName
            // must then be non-null, or Path.Combine throws. Without a cache folder, the download
            // goes to the temp folder.
            if (!string.IsNullOrEmpty(cacheFolder))
            {
                TempFile = System.IO.Path.Combine(cacheFolder, silverlightZipName);
                if (!System.IO.File.Exists(TempFile))
                {
                    if (!FennoRel.Web.DownloadFile(url.AbsoluteUri, TempFile))
                        throw new Exception(string.Format("Could not download file from: {0}", url.AbsoluteUri));
                }
                else
                    log.Debug("Using zip from cache.");

                this.SilverlightWrapperPrivate(TempFile, true);
            }
            else
                if (!FennoRel.Web.DownloadFile(url.AbsoluteUri, TempFile))
                    throw new Exception(string.Format("Could not download file from: {0}", url.AbsoluteUri));

            this.SilverlightWrapperPrivate(TempFile, true);
        }

        public SilverlightWrapper(string path, bool isZip = true)
        {
            log.DebugFormat("Opening silverlight from: {0} IsZip: {1}", path, isZip);
            this.SilverlightWrapperPrivate(path,isZip);
        }
        
        /// <summary>
        /// useSSL chooses the template to read: Web_With_SSL.config or web.config.
        /// </summary>
        public void SetConnectionString(string sqlConnectionString, bool useSSL)
        {
            // Parsing through the builder rejects a malformed string before any file is touched
            // and writes back its normalized form.
            SqlConnectionStringBuilder ConnStr = new SqlConnectionStringBuilder(sqlConnectionString);
            XmlDocument Doc = new XmlDocument();

            string fileName = useSSL ? "Web_With_SSL.config" : "web.config";

            if (File.Exists(Path.Combine(FolderName , fileName)))
            {
                Doc.Load(Path.Combine(FolderName, fileName));

                // Every element child that has a connectionString attribute gets the same value;
                // comments and text nodes fail the XmlElement test. A missing configuration or
                // connectionStrings section throws NullReferenceException.
                foreach (XmlNode Node in Doc["configuration"]["connectionStrings"].ChildNodes)
                {
                    if (Node is XmlElement && Node.Attributes["connectionString"] != null)
                    {
                        Node.Attributes["connectionString"].Value = ConnStr.ConnectionString;
                    }
                }

                // The result is always saved as web.config, so with useSSL the SSL template's
                // content replaces web.config.
                Doc.Save(Path.Combine(FolderName, "web.config"));
            }
            else
                throw new Exception("Could not find web.config.");
        }

        public void SetMachineKey()
        {
            string FilePath = Path.Combine(this.FolderName, "web.config");
            if (File.Exists(FilePath))
            {
                XmlDocument Doc = new XmlDocument();
                Doc.Load(FilePath);

                // The system.web section must already exist; only machineKey is created when
                // missing.
                XmlNode machineKey = Doc["configuration"]["system.web"]["machineKey"];
                if (machineKey == null)
                    machineKey = Doc["configuration"]["system.web"].AppendChild(Doc.CreateElement("machineKey"));

                // The keys hold 24 and 64 random bytes, which become 48 and 128 hex characters.
                string DecryptionKey = CreateKey(24),
                    ValidationKey = CreateKey(64);

                // XmlAttributeCollection.Append replaces an attribute of the same name, so calling
                // this again gives new keys without duplicate attributes.
                machineKey.Attributes.Append(Doc.CreateAttribute("decryptionKey")).Value = DecryptionKey;
                machineKey.Attributes.Append(Doc.CreateAttribute("validationKey")).Value = ValidationKey;

                Doc.Save(FilePath);
            }
            else
                throw new Exception("Could not find web.config.");
        }

        public void EnableCDN()
        {
            string FilePath = Path.Combine(this.FolderName, "web.config");
            if (File.Exists(FilePath))
            {
                XmlDocument Doc = new XmlDocument();
                Doc.Load(FilePath);

                // SingleOrDefault throws if two appSettings entries share this key, and any
                // element without a key attribute throws inside the lambda. If the entry is
                // missing, nothing changes, but the file is still saved.
                XmlElement XmlEle = Doc["configuration"]["appSettings"].ChildNodes.OfType<XmlElement>().SingleOrDefault(x => x.Attributes["key"].Value == "SilverlightCDN");
                if (XmlEle != null)
                    XmlEle.Attributes["value"].Value = "true";

                Doc.Save(FilePath);
            }
            else
                throw new Exception("Could not find web.config.");
        }

        public void SetClientSSLForReverseProxy()
        {
            string FilePath = Path.Combine(this.FolderName, "web.config");
            if (File.Exists(FilePath))
            {
                XmlDocument Doc = new XmlDocument();
                Doc.Load(FilePath);

                // Same lookup as EnableCDN, for the ConfiguredForHTTPS entry.
                XmlElement XmlEle = Doc["configuration"]["appSettings"].ChildNodes.OfType<XmlElement>().SingleOrDefault(x => x.Attributes["key"].Value == "ConfiguredForHTTPS");
                if (XmlEle != null)
                    XmlEle.Attributes["value"].Value = "true";

                Doc.Save(FilePath);
            }
            else
                throw new Exception("Could not find web.config.");
        }

        /// <summary>
        /// The target folder is deleted and recreated before extraction so no files from an earlier
        /// archive remain. A non-zip path is used as the folder as it is.
        /// </summary>
        private void SilverlightWrapperPrivate(string path, bool isZip)
        {
            if (isZip)
            {
                FileHandling.DeleteDirectoryWithContend(Path.Combine(System.IO.Path.GetTempPath(), "Silverlight"));
                Directory.CreateDirectory(Path.Combine(System.IO.Path.GetTempPath(), "Silverlight"));

                ICSharpCode.SharpZipLib.Zip.FastZip Fs = new ICSharpCode.SharpZipLib.Zip.FastZip();
                Fs.ExtractZip(path, System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Silverlight"), string.Empty);

                this.FolderName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Silverlight");
            }
            else
                this.FolderName = path;
        }

        /// <summary>
        /// Fills numBytes bytes from the cryptographic random generator and returns them as hex.
        /// </summary>
        private static string CreateKey(int numBytes)
        {
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                byte[] buff = new byte[numBytes];

                rng.GetBytes(buff);
                return BytesToHexString(buff);
            }
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits; for example, 0x0A gives "0A". The initial
        /// capacity of 64 is only a starting size, and the builder grows as needed.
        /// </summary>
        private static string BytesToHexString(byte[] bytes)
        {
            StringBuilder hexString = new StringBuilder(64);
            for (int counter = 0; counter < bytes.Length; counter++)
                hexString.Append(String.Format("{0:X2}", bytes[counter]));
            return hexString.ToString();
        }
    }
}
