/*
 * Tests the `Zip` helpers on archives written into a temporary folder that is removed after each
 * test. Extraction is checked in full and with a directory filter that also overwrites existing
 * files. The tests also check that a missing archive raises `FileNotFoundException` from both
 * overloads. The last test reads back an archive that `AddFileToZip` built with two calls.
 */
using System;
using System.IO;
using System.Linq;
using FennoRel;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Backend.Tests.FennoRel
{
    public class ZipTests
    {
        [Fact]
        public void UnZip_ExtractsAllEntriesWithFolders()
        {
            using (var folder = new TempFolder())
            {
                // `WriteZip` takes the archive name followed by alternating entry names and
                // contents. The entry "bin/app.dll" forces a subfolder to be created on
                // extraction.
                string zip = folder.WriteZip("package.zip", "readme.txt", "read me", "bin/app.dll", "binary");

                Zip.UnZip(zip, folder.Combine("out"));

                Assert.Equal("read me", File.ReadAllText(folder.Combine("out/readme.txt")));
                Assert.Equal("binary", File.ReadAllText(folder.Combine("out/bin/app.dll")));
            }
        }

        [Fact]
        public void UnZip_WithDirectoryFilterExtractsOnlyMatchingFoldersAndOverwrites()
        {
            using (var folder = new TempFolder())
            {
                // There are three entries: one at the root, one under "keep" and one under "skip".
                // Only the "keep" entry should survive the filter.
                string zip = folder.WriteZip("package.zip", "root.txt", "root", "keep/a.txt", "new a", "skip/b.txt", "b");
                // A file with old content already exists at the target, so the test also proves
                // that extraction overwrites it.
                folder.WriteFile("out/keep/a.txt", "old a");

                Zip.UnZip(zip, folder.Combine("out"), "keep");

                Assert.Equal("new a", File.ReadAllText(folder.Combine("out/keep/a.txt")));
                Assert.False(File.Exists(folder.Combine("out/skip/b.txt")));
                // A root-level entry does not match the "keep" filter, so it is skipped as well.
                Assert.False(File.Exists(folder.Combine("out/root.txt")));
            }
        }

        [Fact]
        public void UnZip_RethrowsWhenZipIsMissing()
        {
            using (var folder = new TempFolder())
            {
                // Both overloads must let the missing-archive error surface as
                // `FileNotFoundException` and not swallow it.
                Assert.Throws<FileNotFoundException>(() => Zip.UnZip(folder.Combine("none.zip"), folder.Combine("out")));
                Assert.Throws<FileNotFoundException>(() => Zip.UnZip(folder.Combine("none.zip"), folder.Combine("out"), "keep"));
            }
        }

        [Fact]
        public void AddFileToZip_CreatesZipThenAddsToIt()
        {
            using (var folder = new TempFolder())
            {
                string zipName = folder.Combine("backup.zip");
                folder.WriteFile("first.bak", "first");
                folder.WriteFile("sub/second.bak", "second");

                // The first call creates the archive because none exists yet. The second call adds
                // to that same archive.
                Zip.AddFileToZip(folder.Combine("first.bak"), zipName);
                Zip.AddFileToZip(folder.Combine("sub/second.bak"), zipName);

                using (var zip = new ZipFile(zipName))
                {
                    // The entry names carry no folder, so "sub/second.bak" is stored as
                    // "second.bak". Sorting makes the check independent of entry order.
                    Assert.Equal(new[] { "first.bak", "second.bak" }, zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n));
                    using (var reader = new StreamReader(zip.GetInputStream(zip.GetEntry("second.bak"))))
                    {
                        Assert.Equal("second", reader.ReadToEnd());
                    }
                }
            }
        }
    }
}
