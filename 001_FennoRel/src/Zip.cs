/*
 * Static helpers over SharpZipLib: two UnZip overloads unpack an archive, logging any failure as
 * fatal before rethrowing it, and AddFileToZip adds one file to an archive that exists or is
 * created new.
 */
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using System;
using System.IO;


namespace FennoRel
{
    public class Zip 
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Zip));
        public static void UnZip(string fileName, string OutputDirectory)
        {
            try
            {
                FastZip fZip = new FastZip();
                fZip.ExtractZip(fileName, OutputDirectory, String.Empty);
            }
            catch (Exception ex)
            {
                log.Fatal("Unzip failed", ex);
                throw ex;
            }
        }

        public static void UnZip(string fileName, string outputDirectory, string directoryFilter)
        {
            try
            {
                FastZip fZip = new FastZip();
                // Always overwrites existing files; only directories matching directoryFilter are
                // extracted, and restoreDateTime false leaves extraction-time timestamps on files.
                fZip.ExtractZip(fileName, outputDirectory, FastZip.Overwrite.Always, null, null, directoryFilter, false);
            }
            catch (Exception ex)
            {
                log.Fatal("Unzip failed", ex);
                throw ex;
            }
        }

        public static void AddFileToZip(string fileName, string zipName)
        {
            ZipFile zipFile;
            if (File.Exists(zipName))
            {
                zipFile = new ZipFile(zipName);
            }else
                zipFile = ZipFile.Create(zipName);
            
            using ( zipFile )
            {
                // Changes are gathered between BeginUpdate and CommitUpdate and written to the
                // archive when committed.
                zipFile.BeginUpdate();
                // The entry is stored at the archive root under its bare file name, so source
                // folder paths are not kept.
                zipFile.Add(fileName, Path.GetFileName(fileName));
                zipFile.CommitUpdate();
                zipFile.Close();
            }

        }

    }
}
