using System.Collections.Generic;
using System.IO;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// Outcome of a file system operation; ErrorMessage says why it failed.
    /// </summary>
    public abstract class FileSystemResult
    {
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// A file read as text.
    /// </summary>
    public class FileResult : FileSystemResult
    {
        public string Data { get; set; }
    }

    /// <summary>
    /// A file read into, or written from, a stream.
    /// </summary>
    public class StreamResult : FileSystemResult
    {
        public Stream Stream { get; set; }
    }

    /// <summary>
    /// The entries of a file listing.
    /// </summary>
    public class FileListResult : FileSystemResult
    {
        public List<FileSystemItem> Files { get; set; }
    }

    /// <summary>
    /// One entry of a file listing.
    /// </summary>
    public class FileSystemItem
    {
        public FileSystemItemType Type { get; set; }

        public uint Size { get; set; }

        public string Path { get; set; }
    }

    /// <summary>
    /// Sizes of a file system volume as the mower reports them, in bytes.
    /// </summary>
    public class MowerFileSystemInfo
    {
        public uint TotalSize { get; set; }

        public uint UsedSize { get; set; }

        public uint FreeSize { get; set; }
    }
}
