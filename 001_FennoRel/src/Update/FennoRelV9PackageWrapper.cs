/*
 * Downloads a versioned website package zip, then unpacks it into a website folder and points the
 * connection strings in its api Web.config at a given SQL database. The constructor gets the zip
 * and remembers its path, either reusing a copy in a cache folder or downloading afresh into the
 * temp folder. ExtractTo must be called afterwards to unpack and patch the site. Unpacking goes
 * through a random temporary folder, which is removed even when copying fails.
 */
using System;
using System.IO;
using log4net;
using System.Xml;

namespace FennoRel.Update
{
    public class FennoRelV9PackageWrapper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(FennoRelV9PackageWrapper));

        private const string DefaultZipName = "fennorelv9.zip";
        private const string DefaultURL = "https://update.example/{0}{1:00}{2:000}/fennorelv9_{3}.zip";

        private string zipFileName;

        public FennoRelV9PackageWrapper(Version version, string cacheFolder = null)
        {
            var url = string.Format(DefaultURL, version.Major, version.Minor, version.Build, version.Revision);

            if (!string.IsNullOrEmpty(cacheFolder))
            {
                if (!Directory.Exists(cacheFolder))
                    Directory.CreateDirectory(cacheFolder);
                var localName = Path.Combine(cacheFolder, version.ToString() + "_" + DefaultZipName);
                if (!File.Exists(localName) && !Web.DownloadFile(url, localName))
                {
                    throw new Exception(string.Format("Could not download file from: {0}", url));
                }
                zipFileName = localName;
            }
            else
            {
                // Without a cache folder, every instance downloads again to the same temp file
                // name and overwrites the previous download.
                var localName = Path.Combine(Path.GetTempPath(), DefaultZipName);
                if (!Web.DownloadFile(url, localName))
                {
                    throw new Exception(string.Format("Could not download file from: {0}", url));
                }
                zipFileName = localName;
            }
        }

        public void ExtractTo(string websiteDirectory, string sqlConnectionString)
        {
            // Web.config is expected under api in the copied site; if it is not there after
            // copying, Load throws.
            var webconfigPath = Path.Combine(websiteDirectory, "api", "Web.config");

            log.InfoFormat("Extrating website to: {0}", websiteDirectory);
            if (!Directory.Exists(websiteDirectory))
            {
                Directory.CreateDirectory(websiteDirectory);
            }

            var tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            try
            {
                Zip.UnZip(zipFileName, tempPath);
                // Files are copied over existing ones, so files already in the target that the
                // package lacks remain.
                CopyFilesRecursively(new DirectoryInfo(tempPath), new DirectoryInfo(websiteDirectory));
                            
            }
            finally
            {
                if (Directory.Exists(tempPath))
                {
                    Directory.Delete(tempPath, true);
                }
            }

            log.InfoFormat("Replacing connectionstring");

            var doc = new XmlDocument();
            doc.Load(webconfigPath);
            // Every element child that has a connectionString attribute gets the same string; a
            // missing configuration or connectionStrings element makes the indexer return null and
            // this line throw.
            foreach (XmlNode node in doc["configuration"]["connectionStrings"].ChildNodes)
            {
                if (node is XmlElement && node.Attributes["connectionString"] != null)
                {
                    node.Attributes["connectionString"].Value = sqlConnectionString;
                }
            }

            doc.Save(webconfigPath);
        }

        /// <summary>
        /// Rebuilds the source tree under target depth-first and overwrites files of the same name;
        /// CreateSubdirectory returns the folder even if it already exists.
        /// </summary>
        public static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            foreach (DirectoryInfo dir in source.GetDirectories())
                CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
            foreach (FileInfo file in source.GetFiles())
                file.CopyTo(Path.Combine(target.FullName, file.Name), true);
        }


    }
}
