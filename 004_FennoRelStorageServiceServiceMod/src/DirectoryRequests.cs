/*
 * Declares the ServiceStack request and response DTOs for directory operations inside a named
 * virtual directory: reading a directory tree, creating, deleting, moving and copying. Every
 * request carries VirtualDirectory as a required path parameter, and each pairs it with a
 * DirectoryPath inside it. The info request returns a DirectoryModel, which nests further
 * DirectoryModel and FileModel lists to form a tree. The other requests implement IReturnVoid and
 * return no body. The ApiMember attributes only describe parameters for API metadata and hold no
 * logic.
 */
namespace FennoRel.StorageService.ServiceModel
{
    using System.Collections.Generic;

    using ServiceStack;

    /// <summary>
    /// IReturn&lt;DirectoryModel&gt; lets ServiceStack typed clients infer the response type, so
    /// sending this request deserializes the reply straight into a DirectoryModel.
    /// </summary>
    public class DirectoryInfoRequest : IReturn<DirectoryModel>
    {
        [ApiMember(
            Name = "VirtualDirectory", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "The virtual directory to access")]
        public string VirtualDirectory { get; set; }

        /// <summary>
        /// Optional here and on the create, move and copy requests, but required on the delete
        /// request.
        /// </summary>
        [ApiMember(
            Name = "DirectoryPath", 
            IsRequired = false, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "The directory path to access inside the virtual directory")]
        public string DirectoryPath { get; set; }

        /// <summary>
        /// Nullable so that an absent query value stays null instead of becoming false; the class
        /// sets no default, so the default of true given in the description must be applied where
        /// the request is handled.
        /// </summary>
        [ApiMember(
            Name = "IncludeSubDirectories", 
            IsRequired = false, 
            DataType = "boolean", 
            ParameterType = "query", 
            Description = "If sub directories should be included (Default: true)")]
        public bool? IncludeSubDirectories { get; set; }

        /// <summary>
        /// Its description ties it to IncludeSubDirectories, but nothing in this class enforces
        /// that pairing.
        /// </summary>
        [ApiMember(
            Name = "IncludeChildrensDirectories", 
            IsRequired = false, 
            DataType = "boolean", 
            ParameterType = "query", 
            Description =
                "If directories should include their sub directories (Default: true) (Requires: IncludeSubDirectories)")
        ]
        public bool? IncludeChildrensDirectories { get; set; }

        [ApiMember(
            Name = "IncludeFiles", 
            IsRequired = false, 
            DataType = "boolean", 
            ParameterType = "query", 
            Description = "If directories should include files (Default: true)")]
        public bool? IncludeFiles { get; set; }
    }

    /// <summary>
    /// The parent location comes from the route while the new directory's Name comes from the
    /// request body.
    /// </summary>
    public class DirectoryCreateRequest : IReturnVoid
    {
        [ApiMember(
            Name = "VirtualDirectory", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "The virtual directory to access")]
        public string VirtualDirectory { get; set; }

        [ApiMember(
            Name = "DirectoryPath", 
            IsRequired = false, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "The directory path to access inside the virtual directory")]
        public string DirectoryPath { get; set; }

        [ApiMember(
            Name = "Name", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "body", 
            Description = "Name of the new directory")]
        public string Name { get; set; }
    }

    public class DirectoryDeleteRequest : IReturnVoid
    {
        [ApiMember(
            Name = "VirtualDirectory", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "The virtual directory to access")]
        public string VirtualDirectory { get; set; }

        [ApiMember(
            Name = "DirectoryPath", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "The directory path to access inside the virtual directory")]
        public string DirectoryPath { get; set; }
    }

    /// <summary>
    /// The move and copy requests have the same shape: the source comes from the route and
    /// DestinationDirectoryPath is declared a body parameter, so a client sends it as body content.
    /// </summary>
    public class DirectoryMoveRequest : IReturnVoid
    {
        [ApiMember(
            Name = "VirtualDirectory", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "The virtual directory to access")]
        public string VirtualDirectory { get; set; }

        [ApiMember(
            Name = "DirectoryPath", 
            IsRequired = false, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "Source directory path")]
        public string DirectoryPath { get; set; }

        [ApiMember(
            Name = "DestinationDirectoryPath", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "body", 
            Description = "Destination directory path")]
        public string DestinationDirectoryPath { get; set; }
    }

    public class DirectoryCopyRequest : IReturnVoid
    {
        [ApiMember(
            Name = "VirtualDirectory", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "The virtual directory to access")]
        public string VirtualDirectory { get; set; }

        [ApiMember(
            Name = "DirectoryPath", 
            IsRequired = false, 
            DataType = "string", 
            ParameterType = "path", 
            Description = "Source directory path")]
        public string DirectoryPath { get; set; }

        [ApiMember(
            Name = "DestinationDirectoryPath", 
            IsRequired = true, 
            DataType = "string", 
            ParameterType = "body", 
            Description = "Destination directory path")]
        public string DestinationDirectoryPath { get; set; }
    }

    /// <summary>
    /// Recursive result shape: Directories holds child DirectoryModel nodes and Files holds the
    /// files, so a whole subtree fits in one response. Neither list is initialized here, so both
    /// start null until filled.
    /// </summary>
    public class DirectoryModel
    {
        public string Name { get; set; }

        public string FullPath { get; set; }

        public System.DateTime LastWrite { get; set; }

        public System.DateTime LastRead { get; set; }

        public List<DirectoryModel> Directories { get; set; }

        public List<FileModel> Files { get; set; }
    }
}
