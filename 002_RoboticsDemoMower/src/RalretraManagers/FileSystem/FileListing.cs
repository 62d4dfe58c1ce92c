/*
 * Lets a client pull file-system items one at a time through a handle, and holds the small types
 * that pair a path with its kind. FileListing keeps one enumerator alive between calls, so items
 * come out in the source's order and each one only once. ComputerFilePath asks the disk on every
 * call whether its path is a directory.
 */
using System.Diagnostics.CodeAnalysis;
using NLog;
using Robotics.DemoMower.Models;
using JalveLor.RalretraParser;
using JalveLor.Protocols.Seltedor;

namespace Robotics.DemoMower.RalretraManagers.FileSystem;

internal readonly struct ComputerFilePath
{
    public ComputerFilePath(string path)
    {
        Path = path;
    }

    public string Path { get; }
    /// <summary>
    /// This is checked against the disk each time it is read, so the answer follows later changes
    /// to the folder.
    /// </summary>
    public bool IsDirectory => Directory.Exists(Path);
    public FileSystemInfo GetFileSystemInfo() => IsDirectory ? new DirectoryInfo(Path) : new FileInfo(Path);
}

internal class FileListing : IDisposable
{
    private readonly IEnumerator<FileSystemItem> _enumerator;

    public FileListing(IEnumerable<FileSystemItem> files)
    {
        _enumerator = files.GetEnumerator();
    }

    public void Dispose()
    {
        _enumerator.Dispose();
    }

    /// <summary>
    /// Moves the shared enumerator on by one step. When the sequence is exhausted it returns false
    /// and sets the item to null.
    /// </summary>
    public bool TryReadNext([NotNullWhen(true)] out FileSystemItem? fileSystemItem)
    {
        if (_enumerator.MoveNext())
        {
            fileSystemItem = _enumerator.Current;
            return true;
        }

        fileSystemItem = null;
        return false;
    }
}

internal class FileSystemItem
{
    public FileSystemItem(MowerPath path, FileSystemItemType type)
    {
        Path = path;
        Type = type;
    }

    public MowerPath Path { get; }
    public FileSystemItemType Type { get; }
}
