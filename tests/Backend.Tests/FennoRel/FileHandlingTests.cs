/*
 * Exercises the static FileHandling helpers and the string Write extension on streams. The helpers
 * covered split paths into file names, expand %NAME% environment variables, find a line by its
 * prefix, copy and delete directory trees, and rename the maintenance page between app_online.htm
 * and app_offline.htm. Tests that touch the disk work inside TempFolder instances. Each instance
 * is a new folder that is deleted with its content on Dispose, so no test sees another test's
 * files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using FennoRel;
using Xunit;

namespace Backend.Tests.FennoRel
{
    public class FileHandlingTests
    {
        [Theory]
        [InlineData(@"C:\inetpub\site\web.config", "web.config")]
        [InlineData("http://update.example/9/silverlight.zip", "silverlight.zip")]
        [InlineData(@"C:\updates\9/frontend.zip", "frontend.zip")]
        [InlineData("plain.txt", "plain.txt")]
        public void Getfilename_ReturnsLastPartOfBackslashOrSlashPath(string path, string expected)
        {
            // The cases mix backslashes, slashes and no separator at all. The third case shows
            // that a path using both kinds yields the part after the last separator of either
            // kind.
            Assert.Equal(expected, FileHandling.Getfilename(path));
        }

        [Fact]
        public void ReplaceCmdLikeVars_ExpandsEnvironmentVariables()
        {
            // The GUID suffix keeps this variable from clashing with one already set in the
            // environment.
            string name = "FENNOREL_TEST_" + Guid.NewGuid().ToString("N");
            Environment.SetEnvironmentVariable(name, "/srv/fennorel");
            try
            {
                // The expected result shows that the lower-cased reference is expanded too, so the
                // lookup ignores case. A name that is not set stays as written, percent signs
                // included.
                string text = "%" + name + "%/bin, %" + name.ToLower() + "% and %fennorel_not_set_var%";

                Assert.Equal("/srv/fennorel/bin, /srv/fennorel and %fennorel_not_set_var%", FileHandling.ReplaceCmdLikeVars(text));
            }
            finally
            {
                // Setting the value to null removes the variable, so it does not leak into later
                // tests in the same process.
                Environment.SetEnvironmentVariable(name, null);
            }
        }

        [Theory]
        [InlineData("Version=", "Version=9.17")]
        [InlineData("Build", "Build=1")]
        [InlineData("Missing", "")]
        public void FindLineInText_ReturnsFirstLineStartingWithTextOrEmpty(string start, string expected)
        {
            // Two lines start with "Build", so the "Build" case shows that the first match wins.
            // The "Version=" case shows that the prefix may include the separator. No match gives
            // an empty string.
            string[] text = { "Name=Frontend", "Version=9.17", "Build=1", "Build=2" };

            Assert.Equal(expected, FileHandling.FindLineInText(start, text));
        }

        [Fact]
        public void CopyFilesAndDirectorysInDirectory_CopiesTreeOverExistingFilesAndGetFilesRecursiveListsIt()
        {
            using (var source = new TempFolder())
            using (var target = new TempFolder())
            {
                source.WriteFile("root.txt", "root");
                source.WriteFile(Path.Combine("a", "one.txt"), "one");
                source.WriteFile(Path.Combine("a", "b", "two.txt"), "two");
                // The target already holds root.txt with other content, so the later check proves
                // that copying overwrites it.
                target.WriteFile("root.txt", "old");

                FileHandling.CopyFilesAndDirectorysInDirectory(source.Path, target.Path);

                // Each path is cut to the part after target.Path and its separator, with forward
                // slashes, so the comparison holds on Windows and Unix. Ordinal order puts
                // "a/b/two.txt" before "a/one.txt" because 'b' sorts before 'o'.
                var files = FileHandling.GetFilesRecursive(target.Path)
                    .Select(f => f.Substring(target.Path.Length + 1).Replace('\\', '/'))
                    .OrderBy(f => f, StringComparer.Ordinal);
                Assert.Equal(new[] { "a/b/two.txt", "a/one.txt", "root.txt" }, files);
                Assert.Equal("root", File.ReadAllText(target.Combine("root.txt")));
                Assert.Equal("two", File.ReadAllText(target.Combine(Path.Combine("a", "b", "two.txt"))));
            }
        }

        [Fact]
        public void DeleteDirectoryWithContend_RemovesTreeAndIgnoresMissingFolder()
        {
            using (var folder = new TempFolder())
            {
                folder.WriteFile(Path.Combine("x", "y", "file.txt"), "data");
                folder.WriteFile("top.txt", "data");

                FileHandling.DeleteDirectoryWithContend(folder.Path);
                // The second call runs on a folder that no longer exists and must not throw.
                FileHandling.DeleteDirectoryWithContend(folder.Path);

                Assert.False(Directory.Exists(folder.Path));
            }
        }

        [Fact]
        public void Write_WritesStringToStreamInDefaultEncoding()
        {
            using (var stream = new MemoryStream())
            {
                // Stream has no Write overload taking only a string, so this call binds to the
                // FennoRel extension method. Its bytes must equal Encoding.Default's encoding of
                // the text.
                stream.Write("Version 9.17");

                Assert.Equal(Encoding.Default.GetBytes("Version 9.17"), stream.ToArray());
            }
        }

        /// <summary>
        /// With online set to false, app_online.htm is renamed to app_offline.htm. With true, the
        /// rename goes the other way. In both cases the content moves with the file.
        /// </summary>
        [Theory]
        [InlineData(false, "app_online.htm", "app_offline.htm")]
        [InlineData(true, "app_offline.htm", "app_online.htm")]
        public void SetAppOnline_RenamesTheMaintenancePage(bool online, string from, string to)
        {
            using (var site = new TempFolder())
            {
                site.WriteFile(from, "maintenance");

                FileHandling.SetAppOnline(online, site.Path);

                Assert.False(File.Exists(site.Combine(from)));
                Assert.Equal("maintenance", File.ReadAllText(site.Combine(to)));
            }
        }

        [Fact]
        public void SetAppOnline_KeepsExistingDestinationAndRemovesSource()
        {
            using (var site = new TempFolder())
            {
                // Both pages exist here. The destination keeps its own content ("kept") and the
                // source is still removed.
                site.WriteFile("app_offline.htm", "new");
                site.WriteFile("app_online.htm", "kept");

                FileHandling.SetAppOnline(true, site.Path);

                Assert.False(File.Exists(site.Combine("app_offline.htm")));
                Assert.Equal("kept", File.ReadAllText(site.Combine("app_online.htm")));
                // A null site path must raise ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => FileHandling.SetAppOnline(true, null));
            }
        }
    }
}
