/*
 * Declares the ServiceStack request and response DTOs for single-file operations inside a virtual
 * directory: metadata, download, delete, move, copy and upload. Every request identifies its
 * target by VirtualDirectory plus FilePath, and both are required path parameters. The info
 * request returns a FileModel and the download request returns a raw Stream. The remaining
 * requests implement IReturnVoid.
 */
namespace FennoRel.StorageService.ServiceModel
{
    using System.IO;

    using ServiceStack;

    public class FileInfoRequest : IReturn<FileModel>
    {
        [ApiMember(
            Name = "VirtualDirectory", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "The virtual directory to access")]
        public string VirtualDirectory { get; set; }

        [ApiMember(Name = "FilePath", IsRequired = true, DataType = "string", ParameterType = "path", Description = "File path")]
        public string FilePath { get; set; }
    }

    /// <summary>
    /// IReturn&lt;Stream&gt; tells typed clients to hand back the response body as a Stream instead
    /// of deserializing it into a DTO.
    /// </summary>
    public class FileDownloadRequest : IReturn<Stream>
    {
        [ApiMember(
            Name = "VirtualDirectory", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "The virtual directory to access")]
        public string VirtualDirectory { get; set; }

        [ApiMember(Name = "FilePath", IsRequired = true, DataType = "string", ParameterType = "path", Description = "File path")]
        public string FilePath { get; set; }
    }

    public class FileDeleteRequest : IReturnVoid
    {
        [ApiMember(
            Name = "VirtualDirectory", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "The virtual directory to access")]
        public string VirtualDirectory { get; set; }

        [ApiMember(Name = "FilePath", IsRequired = true, DataType = "string", ParameterType = "path", Description = "File path")]
        public string FilePath { get; set; }
    }

    /// <summary>
    /// Unlike the directory move, the destination here is declared a path parameter, so both
    /// FilePath and DestinationFilePath are expected in the route.
    /// </summary>
    public class FileMoveRequest : IReturnVoid
    {
        [ApiMember(
            Name = "VirtualDirectory", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "The virtual directory to access")]
        public string VirtualDirectory { get; set; }

        [ApiMember(
            Name = "FilePath", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "Source file path")]
        public string FilePath { get; set; }

        [ApiMember(
            Name = "DestinationFilePath", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "Destination file path")]
        public string DestinationFilePath { get; set; }
    }

    /// <summary>
    /// Same shape as FileMoveRequest: source and destination are both route values.
    /// </summary>
    public class FileCopyRequest : IReturnVoid
    {
        [ApiMember(
            Name = "VirtualDirectory", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "The virtual directory to access")]
        public string VirtualDirectory { get; set; }

        [ApiMember(
            Name = "FilePath", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "Source file path")]
        public string FilePath { get; set; }

        [ApiMember(
            Name = "DestinationFilePath", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "Destination file path")]
        public string DestinationFilePath { get; set; }
    }

    /// <summary>
    /// Only the target location is declared here; this DTO has no property for the file's content.
    /// </summary>
    public class FileUploadRequest : IReturnVoid
    {
        [ApiMember(
            Name = "VirtualDirectory", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "The virtual directory to access")]
        public string VirtualDirectory { get; set; }

        [ApiMember(Name = "FilePath", IsRequired = true, DataType = "string", ParameterType = "path", Description = "File path")]
        public string FilePath { get; set; }
    }

    /// <summary>
    /// Flat file metadata, also used as the element type of DirectoryModel.Files.
    /// </summary>
    public class FileModel
    {
        public string Name { get; set; }

        public string FullPath { get; set; }

        public System.DateTime LastWrite { get; set; }

        public System.DateTime LastRead { get; set; }

        /// <summary>
        /// A long rather than an int, so sizes above 2,147,483,647 bytes (about 2 GB) still fit.
        /// </summary>
        public long Length { get; set; }
    }
}
