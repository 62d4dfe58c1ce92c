/*
 * Wraps one file that lives under a base directory and exposes its size, timestamps, a read stream
 * and its path relative to that base. One constructor takes an absolute path and the other
 * resolves a path relative to the base.
 */
namespace Robotics.DemoMower.RalretraManagers.FileSystem;

internal class LocalFileInfo
{
    private readonly DirectoryInfo _directoryInfo;
    private readonly FileInfo _fileInfo;

    public LocalFileInfo(string basePath, ComputerFilePath actualPath)
    {
        _directoryInfo = new DirectoryInfo(basePath);
        _fileInfo = new FileInfo(actualPath.Path);
    }

    public LocalFileInfo(string basePath, MowerPath mowerPath)
    {
        _directoryInfo = new DirectoryInfo(basePath);
        var path = Path.Combine(basePath, mowerPath.Path);
        _fileInfo = new FileInfo(path);
    }

    public long Length => _fileInfo.Length;
    public DateTime CreationTime => _fileInfo.CreationTime;
    public DateTime LastWriteTime => _fileInfo.LastWriteTime;

    /// <summary>
    /// Removes the base directory's full path from the file's full path, then any leading
    /// separators. For example, base "C:\data" and file "C:\data\maps\a.bin" give "maps\a.bin".
    /// </summary>
    public string MowerPath => _fileInfo.FullName.Replace(_directoryInfo.FullName, "").TrimStart('\\').TrimStart('/');

    public Stream OpenRead()
    {
        return _fileInfo.OpenRead();
    }
}
