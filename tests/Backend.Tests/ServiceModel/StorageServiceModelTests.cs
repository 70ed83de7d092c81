/*
 * Pins how the ServiceStack text serializers handle the storage request and model types, in the
 * form a client would send and receive. The request DTOs are written as a JSON body and as a query
 * string, and one is read back. The directory model is read back from JSON with nested
 * directories, large file lengths and two date notations.
 */
using System;
using System.Linq;
using FennoRel.StorageService.ServiceModel;
using ServiceStack;
using ServiceStack.Text;
using Xunit;

namespace Backend.Tests.ServiceModel
{
    public class StorageServiceModelTests
    {
        [Fact]
        public void Requests_SerializeAsJsonBodyAndQueryStringAsAClientSendsThem()
        {
            var create = new DirectoryCreateRequest { VirtualDirectory = "files", DirectoryPath = "docs/2024", Name = "invoices" };
            var info = new DirectoryInfoRequest { VirtualDirectory = "files", DirectoryPath = "docs", IncludeFiles = false };
            var move = new FileMoveRequest { VirtualDirectory = "files", FilePath = "a.txt", DestinationFilePath = "old/a.txt" };

            // Only the properties that were set appear, in declaration order.
            // `JsonSerializer.SerializeToString` on the next line must give the same shape as
            // `ToJson`.
            Assert.Equal("{\"VirtualDirectory\":\"files\",\"DirectoryPath\":\"docs/2024\",\"Name\":\"invoices\"}", create.ToJson());
            // `IncludeFiles` is a nullable flag set to false, so it is written out. The unset
            // `IncludeSubDirectories` is null and is left out.
            Assert.Equal("{\"VirtualDirectory\":\"files\",\"DirectoryPath\":\"docs\",\"IncludeFiles\":false}", JsonSerializer.SerializeToString(info));
            // The slash in the destination path is percent-encoded. `Replace` normalises the
            // escape to lower case so the assertion holds whichever hex case the encoder uses.
            Assert.Equal("VirtualDirectory=files&FilePath=a.txt&DestinationFilePath=old%2fa.txt", QueryStringSerializer.SerializeToString(move).Replace("%2F", "%2f"));

            DirectoryInfoRequest received = JsonSerializer.SerializeToString(info).FromJson<DirectoryInfoRequest>();
            Assert.Equal("docs", received.DirectoryPath);
            Assert.False(received.IncludeFiles.Value);
            // An optional flag that was absent from the JSON stays null after the round trip
            // instead of becoming false.
            Assert.Null(received.IncludeSubDirectories);
        }

        [Fact]
        public void DirectoryModel_ReadsBackNestedDirectoriesAndFiles()
        {
            // The root uses ISO 8601 for `LastWrite`, and the PDF uses the `/Date(milliseconds)/`
            // form for `LastRead`. Both name the same instant, which the asserts below check.
            string json =
                "{\"Name\":\"files\",\"FullPath\":\"/files\",\"LastWrite\":\"2024-03-01T10:00:00.0000000Z\"," +
                "\"Directories\":[{\"Name\":\"docs\",\"FullPath\":\"/files/docs\",\"Directories\":[{\"Name\":\"2024\",\"FullPath\":\"/files/docs/2024\"}]," +
                "\"Files\":[{\"Name\":\"a.pdf\",\"FullPath\":\"/files/docs/a.pdf\",\"Length\":5000000000,\"LastRead\":\"\\/Date(1709287200000)\\/\"}]}]," +
                "\"Files\":[{\"Name\":\"readme.txt\",\"FullPath\":\"/files/readme.txt\",\"Length\":12}]}";

            DirectoryModel root = json.FromJson<DirectoryModel>();

            Assert.Equal("files", root.Name);
            // The comparison is made in UTC, so it does not depend on which `DateTimeKind` the
            // deserializer returns.
            Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc), root.LastWrite.ToUniversalTime());
            Assert.Equal(12, root.Files.Single().Length);
            DirectoryModel docs = root.Directories.Single();
            Assert.Equal("/files/docs/2024", docs.Directories.Single().FullPath);
            FileModel pdf = docs.Files.Single();
            Assert.Equal("/files/docs/a.pdf", pdf.FullPath);
            // 5000000000 is above `Int32.MaxValue` (2147483647), so this passes only if `Length`
            // holds a 64-bit value.
            Assert.Equal(5000000000L, pdf.Length);
            Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc), pdf.LastRead.ToUniversalTime());
            // A directory whose JSON has no "Files" key keeps a null collection, not an empty one.
            Assert.Null(docs.Directories.Single().Files);
        }
    }
}
