/*
 * Static helpers for file-system work: taking the last segment of a path, expanding %VAR%
 * environment references, finding a line by prefix, and deleting, copying and listing whole
 * directory trees. They also write text to a stream and switch an app between online and offline
 * by renaming marker files. The tree methods recurse depth-first through Directory.GetDirectories
 * and share no state, so each call works only on the paths it is given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace FennoRel
{
    public static class FileHandling
    {
        public static string Getfilename(string path)
        {

            // Takes the text after the last backslash, and if that still holds a forward slash,
            // re-splits the whole path on '/' and keeps its last part: a\b/c.txt gives b/c.txt
            // after the first split and c.txt after the second. A path that ends in a separator
            // gives an empty string.
            string[] backslashParts = path.Split('\\');
            string file = backslashParts[path.Split(new char[] { '\\' }).Length - 1];

            if (file.Contains("/"))
            {
                string[] slashParts = path.Split('/');
                file = slashParts[path.Split(new char[] { '/' }).Length - 1];
            }

            return file;
        }

        public static string ReplaceCmdLikeVars(string item)
        {
            var envVars = Environment.GetEnvironmentVariables();
            foreach (DictionaryEntry envVar in envVars)
            {
                // Each environment variable is tried in turn as a case-insensitive %NAME% pattern,
                // so %temp% and %TEMP% both become the value of TEMP; a reference to an unknown
                // variable is left as written.
                item = Regex.Replace(item, "%" + envVar.Key.ToString().ToLower() + "%", envVar.Value.ToString(), RegexOptions.IgnoreCase);
            }

            return item;
        }

        public static string FindLineInText(string lineStartWith ,string[] text)
        {

            foreach (string item in text)
            {
                // Returns the first matching line only; with no match the caller gets
                // string.Empty, not null.
                if (item.StartsWith(lineStartWith))
                {
                    return item;
                }

            }

            return string.Empty;
        }

        public static string ApplicationFolder()
        {
            return AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

        }

        public static void DeleteDirectoryWithContend(string path)
        {
            // Subfolders are emptied and removed first, then the files, because Directory.Delete
            // without the recursive flag fails on a non-empty folder; a path that does not exist
            // is ignored.
            if (Directory.Exists(path))
            {
                foreach (string directory in Directory.GetDirectories(path))
                {

                    DeleteDirectoryWithContend(directory);
                }

                foreach (string file in Directory.GetFiles(path))
                {
                    File.Delete(file);

                }

                Directory.Delete(path);

            }
        }

        public static void CopyFilesAndDirectorysInDirectory(string fromPath, string toPath)
        {
            // toPath must already exist, since only subfolders are created here; same-named target
            // files are overwritten and target files with no source counterpart are left in place.
            foreach (string filename in Directory.GetFiles(fromPath))
            {
                File.Copy(filename, Path.Combine(toPath, Path.GetFileName(filename)), true);
            }

            foreach (string directoryname in Directory.GetDirectories(fromPath))
            {
                if (!Directory.Exists(Path.Combine(toPath, Path.GetFileName(directoryname))))
                    Directory.CreateDirectory(
                        Path.Combine(toPath, Path.GetFileName(directoryname)));
                CopyFilesAndDirectorysInDirectory(directoryname, Path.Combine(toPath, Path.GetFileName(directoryname)));
            }
        }

        public static IEnumerable<string> GetFilesRecursive(string path)
        {
            List<string> result = new List<string>();

            result.AddRange(Directory.GetFiles(path));

            string[] directories = Directory.GetDirectories(path);
            foreach (var item in directories)
            {
                result.AddRange(GetFilesRecursive(item));
            }

            return result;
        }

        public static void Write(this Stream stream, string str)
        {
            // Encodes with Encoding.Default and writes the bytes with no length prefix or
            // terminator.
            byte[] buffer = System.Text.Encoding.Default.GetBytes(str);
            stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        ///     Sets application offline or online, based on the value of the first argument.
        /// </summary>
        /// <param name="online">
        ///     Determines whether the site should be brought online or offline.
        /// </param>
        /// <param name="path">
        ///     Path to folder containing files.
        /// </param>
        public static void SetAppOnline(bool online, string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            // determine file names to work with
            const string ofName = "app_offline.htm"; // offline version
            const string olName = "app_online.htm";  // online version

            // determine source and destination using the “online” flag
            var src = Path.Combine(path, online ? ofName : olName);
            // With online true this renames app_offline.htm to app_online.htm; with false it
            // renames app_online.htm to app_offline.htm.
            var dst = Path.Combine(path, online ? olName : ofName);

            // if the source file is in place and the destination is not, copy. Then, delete the file.
            if (File.Exists(src))
            {
                // If the destination already exists it is kept and the source is only deleted; if
                // the source is absent nothing changes.
                if (!File.Exists(dst))
                    // copy first
                    File.Copy(src, dst, true);

                // delete later
                File.Delete(src);
            }
        }
    }
}
