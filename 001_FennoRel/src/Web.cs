/*
 * Wraps WebClient for three small HTTP tasks: saving a file, reading a patch number from a version
 * text file, and fetching a page as text. Each method reports failure through its return value
 * (false, 0 or an empty string) and does not throw.
 */
using log4net;
using System;
using System.Net;
using System.IO;

namespace FennoRel
{
    public class Web
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Web));

        public static bool DownloadFile(string from, string to)
        {
            try
            {
                using (var wc = new WebClient())
                {
                    // NoCacheNoStore skips local caches, so every call fetches the current file
                    // from the server.
                    wc.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                    wc.DownloadFile(from, to);
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return false;
            }
        }

        public static int GetMaxPatchNo(int buildNo)
        {
            try
            {
                string url = string.Format("http://www.update.example/{0}/frontend_version.txt", buildNo);
                using (var wc = new WebClient())
                using (StreamReader stream = new StreamReader(wc.OpenRead(url)))
                    return Convert.ToInt32(stream.ReadLine().Split('.')[1]);
            }
            catch
            {
                return 0;
            }
        }

        public static string GetWebSiteHtml(string url)
        {
            using (var wc = new WebClient())
            {
                try
                {
                    using (StreamReader reader = new StreamReader(wc.OpenRead(url)))
                        return reader.ReadToEnd();
                }
                catch 
                {
                    return string.Empty;
                }
            }
        }
    }
}
