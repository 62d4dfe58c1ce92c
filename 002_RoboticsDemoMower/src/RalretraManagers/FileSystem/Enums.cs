/*
 * Byte-backed codes for file system object and item kinds, compressed-file handling and checksum
 * algorithms.
 */
namespace Robotics.DemoMower.RalretraManagers.FileSystem;

internal enum FileSystemObjectType : byte
{
    File = 0,
    Directory = 1,
}

internal enum FileSystemItemType : byte
{
    File = 0,
    Directory = 1,
}

internal enum CompressedFileHandling : byte
{
    KeepCompressed = 0,
    UncompressIfNeeded = 1,
}

internal enum ChecksumAlgorithm : byte
{
    Md5 = 0,
    Sha256 = 1,
    Crc32 = 2,
}
