/*
 * Serves FileSystem-family requests by mapping the client's mower paths onto a folder on the
 * computer, given by MowerModel.FileSystem.Path. HandleRequest picks a method by command name.
 * Open, Read, Write and Close work through numbered FileStream handles kept in _fileHandles.
 * OpenListing, ReadListing and CloseListing work the same way with FileListing handles. The
 * native-attributes listing is read by position, using a filter and a CRC switch that
 * SetFileListingPath stores for later requests. Every lookup rescans the folder recursively and
 * sorts the result, so counts and indexes reflect the disk at the time of the call, and Dispose
 * closes every handle still open.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using JalveLor.NativeAttributes.Helpers;
using NLog;
using Robotics.DemoMower.Models;
using JalveLor.Robotics.MowerInterface.Extensions;
using JalveLor.RalretraParser;

namespace Robotics.DemoMower.RalretraManagers.FileSystem;

public class FileSystemManager : RalretraManagerBase, IDisposable
{
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// These map the handle numbers given to the client to the open stream or listing. An entry
    /// stays until Close or CloseListing is called, or until Dispose.
    /// </summary>
    private readonly Dictionary<uint, FileStream> _fileHandles = new();
    private readonly Dictionary<uint, FileListing> _fileListingHandles = new();
    private readonly RoboticsCrc32HashAlgorithm _roboticsCrc32HashAlgorithm = new();

    private const uint MaxPayloadSize = 1024;

    /// <summary>
    /// Both counters start at 1, so handle 0 is never issued. They only grow, so a closed handle's
    /// number is not given out again before the counter wraps.
    /// </summary>
    private uint _nextFileHandle = 1;
    private uint _nextFileListingHandle = 1;

    /// <summary>
    /// These are set by SetFileListingPath and read by GetNumberOfFiles and
    /// ReadListingNativeAttributes. They persist across requests. Root means that no filter
    /// applies.
    /// </summary>
    private bool _nativeAttributesFileListingCrc32Enabled;
    private MowerPath _nativeAttributesFileListingFilter = MowerPath.Root;

    public FileSystemManager(DemoMower demoMower)
        : base(demoMower)
    {
    }

    public void Dispose()
    {
        // The keys are copied with ToList because removing entries from the dictionary while
        // enumerating its Keys would throw.
        foreach (var id in _fileHandles.Keys.ToList())
        {
            if (_fileHandles.Remove(id, out var file))
            {
                file.Dispose();
            }
        }

        foreach (var id in _fileListingHandles.Keys.ToList())
        {
            if (_fileListingHandles.Remove(id, out var listing))
            {
                listing.Dispose();
            }
        }

        _roboticsCrc32HashAlgorithm.Dispose();
    }

    /// <summary>
    /// Returning false hands requests of other families to other managers. A known command always
    /// returns true, with an error response on failure. An unknown FileSystem command returns false
    /// with a null response.
    /// </summary>
    protected override bool HandleRequest(NodeLink nodeLink, RalretraElement request, [NotNullWhen(true)] out RalretraElement? response)
    {
        if (request.Family != "FileSystem")
        {
            response = null;
            return false;
        }

        // Every command below combines paths with this folder, so a missing folder is answered
        // with an error here instead of failing inside Path.Combine.
        if (_demoMower.MowerModel.FileSystem.Path == null)
        {
            _logger.Error("Client sent {familyAndCommand} despite filesystem path not being set", request.FamilyAndCommand);
            response = request.CloneAsErrorResponse();
            return true;
        }

        switch (request.Command)
        {
            case "GetNumberOfFiles":
                // The count covers both directory and file items under the current filter. It is
                // recomputed on each call, so it matches the indexes used by
                // ReadListingNativeAttributes.
                return MapResponse(request, out response, "numberOfFiles", GetMowerFileSystemItems(_nativeAttributesFileListingFilter).Length);
            case "GetMaxPayloadSize":
                return MapResponse(request, out response, "maxPayloadSize", MaxPayloadSize);
            case "ReadListingNativeAttributes":
                return ReadListingNativeAttribute(request, out response);
            case "SetFileListingPath":
                return SetFileListingPath(request, out response);
            case "Open":
                return Open(request, out response);
            case "Read":
                return Read(request, out response);
            case "Write":
                return Write(request, out response);
            case "Close":
                return Close(request, out response);
            case "OpenListing":
                return OpenListing(request, out response);
            case "ReadListing":
                return ReadListing(request, out response);
            case "CloseListing":
                return CloseListing(request, out response);
            case "Remove":
                return Remove(request, out response);
            case "Stat":
                return Stat(request, out response);
            case "GetFileChecksum":
                return GetFileChecksum(request, out response);
            case "GetFileChecksumExt":
                return GetFileChecksumExt(request, out response);
        }

        _logger.Error("Unmanaged FileSystem-command: " + request.FamilyAndCommand);
        response = null;
        return false;
    }

    private bool Open(RalretraElement request, out RalretraElement? response)
    {
        var filePath = (MowerPath)request.InParameters["path"].ValueAsString;

        var createHint = request.InParameters["create"].ValueAsBool;
        // Without the create hint, only a path found by the recursive file scan can be opened.
        // Directories are never in that scan.
        if (!createHint && GetFileByPath(filePath) == null)
        {
            _logger.Warn("Client attempted to open non-existing file: {filePath}", filePath);
            response = request.CloneAsErrorResponse();
            return true;
        }

        var readHint = request.InParameters["read"].ValueAsBool;
        var write = request.InParameters["write"].ValueAsBool;
        var writeMode = request.InParameters["writeMode"].ValueAsUInt8;

        // The mode is chosen as follows. Create replaces any existing file. Otherwise the file is
        // opened as it is. When writing, writeMode 0 gives Append, 1 gives Truncate, and any other
        // value keeps Open. For example, create=false, write=true and writeMode=1 give
        // FileMode.Truncate.
        FileMode fileMode;
        if (createHint)
        {
            fileMode = FileMode.Create;
        }
        else
        {
            fileMode = FileMode.Open;
            if (write)
            {
                fileMode = writeMode switch
                {
                    0 => FileMode.Append,
                    1 => FileMode.Truncate,
                    _ => fileMode,
                };
            }
        }

        // If neither read nor write is set, the access value is 0. FileStream rejects that, and
        // the catch below turns it into an error response.
        var fileAccess = (readHint ? FileAccess.Read : 0) | (write ? FileAccess.Write : 0);

        var filePathOnComputer = Path.Combine(_demoMower.MowerModel.FileSystem.Path, filePath.Path);

        try
        {
            // Both paths are resolved to full paths first. This catches ".." segments, and also a
            // rooted mower path, which makes Path.Combine drop the base folder. The check runs
            // before any directory is created.
            if (!IsInsideBaseFolder(_demoMower.MowerModel.FileSystem.Path, filePathOnComputer))
            {
                _logger.Warn("Client attempted to open file outside the filesystem root: {filePath}", filePath);
                response = request.CloneAsErrorResponse();
                return true;
            }

            // Missing parent folders are created so that a new file can be opened inside a
            // subfolder that does not exist yet.
            var directoryName = Path.GetDirectoryName(filePathOnComputer);
            if (!string.IsNullOrWhiteSpace(directoryName) && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            var file = new FileStream(filePathOnComputer, fileMode, fileAccess);
            // The handle number is taken only after the FileStream constructor succeeds, so a
            // failed open does not use up a number.
            var handle = _nextFileHandle;
            _fileHandles.Add(handle, file);
            _nextFileHandle += 1;

            _logger.Trace("Created file handle {handle} for path {path}", handle, filePath);
            response = request.CloneAsResponse();
            response.OutParameters["file"].Value = handle;
            return true;
        }
        catch (Exception e)
        {
            _logger.Error(e);
            response = request.CloneAsErrorResponse();
            return true;
        }
    }

    private bool Read(RalretraElement request, out RalretraElement? response)
    {
        var handle = request.InParameters["file"].ValueAsUInt32;
        if (!_fileHandles.TryGetValue(handle, out var file))
        {
            _logger.Warn("Client attempted to read from non-existing file handle: {fileHandle}", handle);
            response = request.CloneAsErrorResponse();
            return true;
        }

        // The buffer is sized to the requested length and the reply is cut down to what Read
        // returned. For example, asking for 100 bytes with 40 left gives 40. At end of file the
        // data is empty and the length is 0.
        var lengthToRead = request.InParameters["length"].ValueAsUInt32;
        var data = new byte[lengthToRead];
        var bytesRead = file.Read(data, 0, data.Length);

        response = request.CloneAsResponse();
        response.OutParameters["data"].Value = data[..bytesRead];
        response.OutParameters["length"].Value = bytesRead;
        return true;
    }

    private bool Write(RalretraElement request, out RalretraElement? response)
    {
        var handle = request.InParameters["file"].ValueAsUInt32;
        if (!_fileHandles.TryGetValue(handle, out var file))
        {
            _logger.Warn("Client attempted to write to non-existing file handle: {fileHandle}", handle);
            response = request.CloneAsErrorResponse();
            return true;
        }

        try
        {
            var data = request.InParameters["data"].ValueAsByteArray;
            // The whole received array is written at the stream's current position, and the
            // reported length is the array's length.
            file.Write(data, 0, data.Length);

            response = request.CloneAsResponse();
            response.OutParameters["length"].Value = data.Length;
            return true;
        }
        catch (Exception e)
        {
            _logger.Error(e);
            response = request.CloneAsErrorResponse();
            return true;
        }
    }

    private bool Close(RalretraElement request, out RalretraElement? response)
    {
        var handle = request.InParameters["file"].ValueAsUInt32;
        // Remove and lookup happen in one step, so the handle is invalid at once and a second
        // Close gets an error response.
        if (!_fileHandles.Remove(handle, out var file))
        {
            _logger.Warn("Client attempted to close non-existing file handle: {fileHandle}", handle);
            response = request.CloneAsErrorResponse();
            return true;
        }

        file.Dispose();
        response = request.CloneAsResponse();
        return true;
    }

    private bool Remove(RalretraElement request, out RalretraElement? response)
    {
        var path = (MowerPath)request.InParameters["path"].ValueAsString;
        // Only files found by the scan can be removed. Directory paths are not in that list, so
        // they get an error response.
        if (!GetMowerFilePaths().Contains(path))
        {
            _logger.Warn("Client attempted to remove non-existing file: {filePath}", path);
            response = request.CloneAsErrorResponse();
            return true;
        }

        File.Delete(Path.Combine(_demoMower.MowerModel.FileSystem.Path, path.Path));
        response = request.CloneAsResponse();
        return true;
    }

    private bool Stat(RalretraElement request, out RalretraElement? response)
    {
        var filePath = (MowerPath)request.InParameters["path"].ValueAsString;
        // GetFileByPath matches only files, so a directory path gets an error response. That is
        // why the type below is always File.
        var localFileInfo = GetFileByPath(filePath);
        if (localFileInfo == null)
        {
            response = request.CloneAsErrorResponse();
            return true;
        }

        response = request.CloneAsResponse();
        response.OutParameters["type"].Value = (byte)FileSystemObjectType.File;
        response.OutParameters["size"].Value = localFileInfo.Length;
        response.OutParameters["path"].Value = filePath.ToString();

        // These timestamps are set only when the response element defines them.
        if (response.OutParameters.TryGetValue("createTime", out var createTime))
        {
            createTime.Value = localFileInfo.CreationTime.ToUnixTimeStamp();
        }

        if (response.OutParameters.TryGetValue("modifyTime", out var modifyTime))
        {
            modifyTime.Value = localFileInfo.LastWriteTime.ToUnixTimeStamp();
        }

        return true;
    }

    private bool OpenListing(RalretraElement request, out RalretraElement? response)
    {
        var path = (MowerPath)request.InParameters["path"].ValueAsString;

        // The set of paths is fixed when the listing is opened. Size and times are read from disk
        // later, one item at a time, in ReadListing.
        var items = GetMowerFileSystemItems(path);
        var handle = _nextFileListingHandle;
        _fileListingHandles.Add(handle, new FileListing(items));
        _nextFileListingHandle += 1;

        response = request.CloneAsResponse();
        response.OutParameters["listing"].Value = handle;
        return true;
    }

    private bool ReadListing(RalretraElement request, out RalretraElement? response)
    {
        var handle = request.InParameters["listing"].ValueAsUInt32;
        if (!_fileListingHandles.TryGetValue(handle, out var fileListing))
        {
            _logger.Warn("Client attempted to read from non-existing file listing handle: {listingHandle}", handle);
            response = request.CloneAsErrorResponse();
            return true;
        }

        // Running past the last item is signalled with an error response. The handle stays
        // registered until CloseListing.
        if (!fileListing.TryReadNext(out var fileSystemItem))
        {
            response = request.CloneAsErrorResponse();
            return true;
        }

        response = request.CloneAsResponse();
        var path = GetComputerPath(fileSystemItem.Path);
        var pathInfo = path.GetFileSystemInfo();
        // Directories have no length here and report size 0.
        response.OutParameters["size"].Value = pathInfo is FileInfo fileInfo ? fileInfo.Length : 0L;
        response.OutParameters["createTime"].Value = pathInfo.CreationTime.ToUnixTimeStamp();
        response.OutParameters["modifyTime"].Value = pathInfo.LastWriteTime.ToUnixTimeStamp();
        response.OutParameters["path"].Value = fileSystemItem.Path;
        response.OutParameters["type"].Value = (byte)fileSystemItem.Type;
        return true;
    }

    private bool CloseListing(RalretraElement request, out RalretraElement? response)
    {
        var handle = request.InParameters["listing"].ValueAsUInt32;
        if (!_fileListingHandles.Remove(handle, out var listing))
        {
            _logger.Warn("Client attempted to close non-existing file listing handle: {listingHandle}", handle);
            response = request.CloneAsErrorResponse();
            return true;
        }

        listing.Dispose();
        response = request.CloneAsResponse();
        return true;
    }

    private bool ReadListingNativeAttribute(RalretraElement request, out RalretraElement? response)
    {
        // The index points into the same filtered list that GetNumberOfFiles counts, so a client
        // can walk indexes 0 up to count minus 1.
        var maybeComputerPath = GetFileByIndex(_nativeAttributesFileListingFilter, request.InParameters["index"].ValueAsUInt32);
        if (maybeComputerPath == null)
        {
            _logger.Warn("Client requested file index: {fileIndex}, which is too big", request.InParameters["index"].ValueAsUInt32);
            response = request.CloneAsErrorResponse();
            return true;
        }

        response = request.CloneAsResponse();
        var computerPath = maybeComputerPath.Value;
        response.OutParameters["type"].Value = computerPath.IsDirectory ? FileSystemObjectType.Directory : FileSystemObjectType.File;
        response.OutParameters["path"].Value = MowerPath.MakeMowerFilePath(_demoMower.MowerModel.FileSystem.Path, computerPath).ToString();

        if (!computerPath.IsDirectory)
        {
            var fileInfo = (FileInfo)computerPath.GetFileSystemInfo();

            // The CRC is computed only when SetFileListingPath turned it on. It reads the whole
            // file.
            if (_nativeAttributesFileListingCrc32Enabled)
            {
                using var fileStream = fileInfo.OpenRead();
                // The four hash bytes are turned into a number in the machine's byte order.
                response.OutParameters["crc32"].Value = BitConverter.ToUInt32(_roboticsCrc32HashAlgorithm.ComputeHash(fileStream));
            }

            response.OutParameters["size"].Value = fileInfo.Length;
            response.OutParameters["createTime"].Value = fileInfo.CreationTime.ToUnixTimeStamp();
            response.OutParameters["modifyTime"].Value = fileInfo.LastWriteTime.ToUnixTimeStamp();
        }

        return true;
    }

    private bool SetFileListingPath(RalretraElement request, out RalretraElement? response)
    {
        _nativeAttributesFileListingFilter = (MowerPath)request.InParameters["path"].ValueAsString;
        _nativeAttributesFileListingCrc32Enabled = request.InParameters["crc32Enabled"].ValueAsBool;
        response = request.CloneAsResponse();
        return true;
    }

    private bool GetFileChecksum(RalretraElement request, out RalretraElement? response)
    {
        // The fixed MD5 algorithm and gzip handling mean the Ext method never reads those two
        // parameters for this command.
        return GetFileChecksumExt(request, out response, ChecksumAlgorithm.Md5, CompressedFileHandling.UncompressIfNeeded);
    }

    private bool GetFileChecksumExt(RalretraElement request, out RalretraElement? response, ChecksumAlgorithm? checksumAlgorithm = null, CompressedFileHandling? compressedFileHandling = null)
    {
        // The values come from the request only when the caller passed none, which is the case for
        // GetFileChecksumExt requests.
        checksumAlgorithm ??= (ChecksumAlgorithm)request.InParameters["algorithm"].ValueAsUInt8;
        compressedFileHandling ??= (CompressedFileHandling)request.InParameters["compressedFileHandling"].ValueAsUInt8;

        var path = (MowerPath)request.InParameters["path"].ValueAsString;

        var file = GetFileByPath(path);
        if (file == null)
        {
            _logger.Warn("Client attempted to get checksum for non-existing file: {filePath}", path);
            response = request.CloneAsErrorResponse();
            return true;
        }

        var readStream = file.OpenRead();

        if (compressedFileHandling == CompressedFileHandling.UncompressIfNeeded)
        {
            // Two bytes are read and the stream is rewound. If they form a gzip header, the hash
            // is taken over the decompressed content. A file shorter than two bytes leaves zeros
            // and is hashed as it is.
            var header = new byte[2];
            _ = readStream.Read(header, 0, 2);
            readStream.Seek(0, SeekOrigin.Begin);

            if (header[0] == 0x1f && header[1] == 0x8b)
            {
                readStream = new System.IO.Compression.GZipStream(readStream, System.IO.Compression.CompressionMode.Decompress);
            }
        }

        try
        {
            // MD5 and SHA256 get a new instance on each call, while Crc32 reuses the shared
            // instance. Any other value throws here. The finally block still closes the stream,
            // and the exception leaves HandleRequest.
            var hashAlgorithm = checksumAlgorithm switch
            {
                ChecksumAlgorithm.Md5 => MD5.Create() as HashAlgorithm,
                ChecksumAlgorithm.Sha256 => SHA256.Create(),
                ChecksumAlgorithm.Crc32 => _roboticsCrc32HashAlgorithm,
                _ => throw new ArgumentOutOfRangeException(nameof(checksumAlgorithm), checksumAlgorithm, null),
            };

            var hash = hashAlgorithm.ComputeHash(readStream);

            response = request.CloneAsResponse();
            response.OutParameters["data"].Value = hash;
            response.OutParameters["length"].Value = hash.Length;
            return true;
        }
        finally
        {
            // When the stream was wrapped, disposing the GZipStream also closes the file stream
            // inside it.
            readStream.Dispose();
        }
    }

    private ComputerFilePath? GetFileByIndex(MowerPath prefix, uint index)
    {
        var files = GetMowerFileSystemItems(prefix);
        // The result is null when the index is past the end. For example, with 3 items, index 3
        // gives null.
        return index >= files.Length ? null : GetComputerPath(files[(int)index].Path);
    }

    private ComputerFilePath GetComputerPath(MowerPath mowerPath) => new(Path.Combine(_demoMower.MowerModel.FileSystem.Path, mowerPath.Path));

    /// <summary>
    /// A separator is appended so that a sibling such as "/data/root2" is not counted as inside
    /// "/data/root". The base folder itself fails the test, because its full path lacks the
    /// trailing separator. The comparison is ordinal, so it is case-sensitive. An empty base means
    /// the current directory.
    /// </summary>
    private static bool IsInsideBaseFolder(string basePath, string candidatePath)
    {
        var baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
        if (!Path.EndsInDirectorySeparator(baseFull))
        {
            baseFull += Path.DirectorySeparatorChar;
        }

        var candidateFull = Path.GetFullPath(candidatePath);
        return candidateFull.StartsWith(baseFull, StringComparison.Ordinal);
    }

    /// <summary>
    /// This scans a fresh, full file list on every call.
    /// </summary>
    private LocalFileInfo? GetFileByPath(MowerPath path)
    {
        foreach (var filePath in GetMowerFilePaths())
        {
            if (filePath == path)
            {
                return new LocalFileInfo(_demoMower.MowerModel.FileSystem.Path, filePath);
            }
        }

        return null;
    }

    private ComputerFilePath[] GetFiles()
    {
        var fileSystemPath = _demoMower.MowerModel.FileSystem.Path;
        // A missing folder is created so that an empty store gives zero files instead of an
        // exception.
        if (!Directory.Exists(fileSystemPath))
        {
            Directory.CreateDirectory(fileSystemPath);
        }

        var files = Directory.GetFiles(fileSystemPath, "*", SearchOption.AllDirectories);

        return files.Select(p => new ComputerFilePath(p)).ToArray();
    }

    /// <summary>
    /// Paths are sorted with the default string comparer, which fixes the order that listings and
    /// index lookups rely on.
    /// </summary>
    private MowerPath[] GetMowerFilePaths()
    {
        return GetFiles()
            .Select(computerPath => MowerPath.MakeMowerFilePath(_demoMower.MowerModel.FileSystem.Path, computerPath))
            .OrderBy(c => c.Path)
            .ToArray();
    }

    /// <summary>
    /// Builds the item list from the sorted file paths. For each file, its directory paths are
    /// added, stopping at the first one outside a non-root filter. The file itself is then added if
    /// it lies under the filter. The HashSet keeps each directory to one entry, added the first
    /// time a file inside it is seen.
    /// </summary>
    private FileSystemItem[] GetMowerFileSystemItems(MowerPath filter)
    {
        var items = new List<FileSystemItem>();
        var addedDirectories = new HashSet<string>();

        var ralretraPaths = GetMowerFilePaths();

        var rootDir = filter == MowerPath.Root;

        foreach (var ralretraPath in ralretraPaths)
        {
            var directoryPaths = ralretraPath.GetDirectoryPaths();
            foreach (var mowerPath in directoryPaths)
            {
                if (!rootDir && !mowerPath.StartsWith(filter))
                {
                    break;
                }

                if (addedDirectories.Add(mowerPath.Path))
                {
                    items.Add(new FileSystemItem(mowerPath, FileSystemItemType.Directory));
                }
            }

            if (rootDir || ralretraPath.StartsWith(filter))
            {
                items.Add(new FileSystemItem(ralretraPath, FileSystemItemType.File));
            }
        }

        return items.ToArray();
    }
}
