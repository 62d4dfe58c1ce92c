/*
 * Gives file access on the mower's G4 file system by sending ProtoJSON function calls through
 * SendHelper and reading named fields from the responses. Most public operations first pick a
 * target node with GetMowerNode, which prefers the main node and falls back to the main installer
 * node. File and listing operations then open a handle, loop over read or write calls, and close
 * the handle in a finally block. The chunk size for every transfer is the shared _maxPayloadSize
 * field, which EstablishMaxPayLoadSize can raise before transfers start. Failures come back as
 * null or as result objects with Success false and an ErrorMessage.
 */
#region References

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.Enumerations;
using JalveLor.Robotics.MowerInterface.Snapshot;

#endregion

namespace JalveLor.Robotics.MowerInterface.G4;

public class FileSystem : NoCacheComponentBase, IFileSystem
{
    // Messages (ProtoJSON)
    private const string GetVersionStringMessage = "LinkManager.GetVersionString()";
    private const string IsFileSystemAvailableMessage = "FileSystem.GetAvailable()";
    private const string GetVolumesMessage = "FileSystem.GetVolumes()";
    private const string OpenListingMessage = "FileSystem.OpenListing(volume:{0}, path:{1})";
    private const string ReadListingMessage = "FileSystem.ReadListing(listing:{0})";
    private const string CloseListingMessage = "FileSystem.CloseListing(listing:{0})";
    /// <summary>
    /// The read-only and write open templates differ only in their read, write, writeMode and
    /// create flags. Both name volume 0, unlike OpenListingMessage, which takes the volume as its
    /// first argument.
    /// </summary>
    private const string OpenReadonlyFileMessage = "FileSystem.Open(volume:0, read:1, write:0, writeMode:0, create:0, path:{0})";
    private const string OpenWriteFileMessage = "FileSystem.Open(volume:0, read:0, write:1, writeMode:1, create:1, path:{0})";
    private const string ReadFilePartMessage = "FileSystem.Read(file: {0}, length: {1})";
    /// <summary>
    /// The data argument is the chunk as an uppercase hex string with no separators, built in
    /// Write. The length argument is the byte count of that chunk, not the string length; bytes
    /// 0x0A 0xFF give data 0AFF with length 2.
    /// </summary>
    private const string WriteFilePartMessage = "FileSystem.Write(file: {0}, length: {1}, data:{2})";
    private const string CloseFileMessage = "FileSystem.Close(file: {0})";
    private const string RemoveFileMessage = "FileSystem.Remove(volume:0, path:{0})";
    private const string MoveFileMessage = "FileSystem.Move(volume:0, from:{0}, to:{1})";
    private const string GetFileSystemInfoMessage = "FileSystem.GetInfo(volume:0)";
    private const string GetNumberOfFilesMessage = "FileSystem.GetNumberOfFiles()";
    private const string GetMaxPayloadSizeMessage = "FileSystem.GetMaxPayloadSize()";
    private const string SetFileListingPathMessage = "FileSystem.SetFileListingPath(volume:0, crc32Enabled:0, path:{0})";

    // Return values (ProtoJSON)
    private const string FileHandleValue = "file";
    /// <summary>
    /// Field names looked up in the responses to the calls above.
    /// </summary>
    private const string FileDataValue = "data";
    private const string VolumesValue = "volumes";
    private const string ListingHandleValue = "listing";
    private const string ListingTypeValue = "type";
    private const string ListingSizeValue = "size";
    private const string ListingPathValue = "path";
    private const string AvailableValue = "available";
    private const string NumberOfFilesValue = "numberOfFiles";
    private const string MaxPayloadSizeValue = "maxPayloadSize";

    /// <summary>
    /// Timeout in milliseconds for most file system calls. Remove, Rename and the node probes pass
    /// none and use SendHelper's default.
    /// </summary>
    private const int FileSystemResponseTimeout = 2000;

    private readonly MowerNode _mainNode;
        
    private readonly MowerNode _mainInstaller;

    /// <summary>
    /// Chunk size in bytes. It is the length asked for in each Read and the upper bound of each
    /// Write; it starts at 128 and only grows through EstablishMaxPayLoadSize.
    /// </summary>
    private int _maxPayloadSize = 128;

    public FileSystem(SendHelper sendHelper, MowerNode mainNode, MowerNode mainInstaller) : base(sendHelper)
    {
        _mainNode = mainNode;
        _mainInstaller = mainInstaller;
    }

    /// <summary>
    /// Returns null when neither node answers the version probe; otherwise returns the available
    /// field, read with the file system timeout.
    /// </summary>
    public async Task<bool?> GetIsAvailable()
    {
        var mowerNode = await GetMowerNode();
        if (mowerNode == null)
        {
            return null;
        }

        return await SendHelper.GetNullableBoolean(IsFileSystemAvailableMessage, AvailableValue, mowerNode, timeoutMs: FileSystemResponseTimeout);
    }

    public async Task<bool?> Remove(string path)
    {
        var mowerNode = await GetMowerNode();
        if (mowerNode == null)
        {
            return null;
        }

        // The path is inserted into the message as given. The result is true when the call did not
        // fail, and null when no node was found.
        var response = await SendHelper.ExecFunction(string.Format(RemoveFileMessage, path), mowerNode);
        return !response.Failed;
    }

    public async Task<bool?> Rename(string oldPath, string newPath)
    {
        var mowerNode = await GetMowerNode();
        if (mowerNode == null)
        {
            return null;
        }

        // Same contract as Remove, with both paths inserted into the move message as given.
        var response = await SendHelper.ExecFunction(string.Format(MoveFileMessage, oldPath, newPath), mowerNode);
        return !response.Failed;
    }

    public async Task<MowerFileSystemInfo?> GetFileSystemInfo()
    {
        // Unlike the calls above, this one skips GetMowerNode and names no node. On success the
        // response fields are mapped onto MowerFileSystemInfo for the G4 generation.
        var response = await SendHelper.ExecFunction(GetFileSystemInfoMessage);
        return response.Failed ? null : SnapshotPropertyApplicator.Applicator<MowerFileSystemInfo>(response, Generation.G4);
    }

    public async Task<uint?> GetNumberOfFiles()
    {
        // Reads the numberOfFiles field without probing the nodes first.
        return await SendHelper.Get<uint?>(GetNumberOfFilesMessage, NumberOfFilesValue);
    }

    public async Task<bool> SetFileListingPath(string path)
    {
        // The support check is made with the unformatted template, so it only asks whether the
        // command is supported, not whether the path is valid. Only the main node is used here.
        if (!SendHelper.CanExecuteCommand(SetFileListingPathMessage, _mainNode))
        {
            return false;
        }

        // Sent with SendAsync rather than ExecFunction; only the Failed flag of the response is
        // used.
        var setFileListingPathResponse = await SendHelper.SendAsync(string.Format(SetFileListingPathMessage, path), _mainNode);

        return !setFileListingPathResponse.Failed;
    }

    public async Task EstablishMaxPayLoadSize()
    {
        int? maxSize = await SendHelper.Get<int?>(GetMaxPayloadSizeMessage, MaxPayloadSizeValue);
        // The payload size only grows. If the device reports 512, chunks become 512 bytes; if it
        // reports 64 or nothing, the size stays where it was.
        if (maxSize == null || maxSize < _maxPayloadSize)
        {
            return;
        }

        _maxPayloadSize = maxSize.Value;
    }

    /// <summary>
    /// Reads a whole file as UTF-8 text by opening it read-only, pulling chunks until an empty or
    /// missing chunk, and closing the handle.
    /// </summary>
    public async Task<FileResult> GetTextFromFile(string filePath, CancellationToken cancel)
    {
        var mowerNode = await GetMowerNode();
        if (mowerNode == null)
        {
            return new FileResult { Success = false, ErrorMessage = "Could not find Main-node or MainInstaller-node" };
        }

        var response = await SendHelper.ExecFunction(string.Format(OpenReadonlyFileMessage, filePath), mowerNode, FileSystemResponseTimeout);
        if (response.Failed)
        {
            return new FileResult { Success = false, ErrorMessage = "Could not open file: " + filePath };
        }

        var fileResult = new FileResult();
        // A response without a file field counts as a read error. No close is sent then, because
        // there is no handle to close.
        if (response.TryGetValue(FileHandleValue, out var value))
        {
            var fileHandle = Convert.ToUInt32(value.Value);
            try
            {
                var fileContentsBuilder = new StringBuilder();
                // One decoder serves the whole file, so a multi-byte character split across two
                // chunks is held back after the first chunk and completed by the next.
                var decoder = Encoding.UTF8.GetDecoder();
                var fileData = await SendHelper.Get<byte[]>(string.Format(ReadFilePartMessage, fileHandle, _maxPayloadSize), FileDataValue, mowerNode, timeoutMs: FileSystemResponseTimeout);

                // The loop stops on cancellation or when Get yields null or an empty array. A null
                // chunk ends the read the same way as an empty one, and the text gathered so far
                // is returned as success.
                while (!cancel.IsCancellationRequested && fileData is not null && fileData.Length > 0)
                {
                    var chars = new char[decoder.GetCharCount(fileData, 0, fileData.Length)];
                    decoder.GetChars(fileData, 0, fileData.Length, chars, 0);
                    var dataString = new string(chars);

                    fileContentsBuilder.Append(dataString);

                    fileData = await SendHelper.Get<byte[]>(string.Format(ReadFilePartMessage, fileHandle, _maxPayloadSize), FileDataValue, mowerNode, timeoutMs: FileSystemResponseTimeout);
                }

                // This returns a new result object; the finally block still closes the handle.
                if (cancel.IsCancellationRequested)
                {
                    return new FileResult
                    {
                        Success = false,
                        ErrorMessage = "Read operation was canceled"
                    };
                }

                fileResult.Success = true;
                fileResult.Data = fileContentsBuilder.ToString();
            }
            finally
            {
                // The close runs on every path once a handle exists, including cancellation and
                // exceptions. A failed close turns an otherwise successful read into a failure,
                // while Data stays set.
                response = await SendHelper.ExecFunction(string.Format(CloseFileMessage, fileHandle), mowerNode, FileSystemResponseTimeout);
                if (response.Failed)
                {
                    fileResult.Success = false;
                    fileResult.ErrorMessage = "Failed to close file after reading";
                }
            }
        }
        else
        {
            fileResult.Success = false;
            fileResult.ErrorMessage = "Error reading file: " + filePath;
        }
        return fileResult;
    }

    public async Task<FileListResult> GetFileList(CancellationToken cancel, int volumeHandle = 0, string? filter = null, IProgress<int>? progress = null)
    {
        // A null filter becomes an empty string; the filter is inserted as the path argument of
        // OpenListing.
        filter ??= "";

        var mowerNode = await GetMowerNode();
        if (mowerNode == null)
        {
            return new FileListResult { Success = false, ErrorMessage = "Could not find Main-node or MainInstaller-node" };
        }

        // SendHelper's own file list is tried first and returned as is when it succeeds. Only
        // after it fails does the method fall back to the listing calls below.
        var sendHelperFileList = await SendHelper.GetFileList(cancel, filter, progress);
        if (sendHelperFileList.Success)
        {
            return sendHelperFileList;
        }

        // string.Format with no arguments returns the template unchanged.
        var isFileSystemAvailableResponse = await SendHelper.ExecFunction(string.Format(IsFileSystemAvailableMessage), mowerNode, FileSystemResponseTimeout);
        if (isFileSystemAvailableResponse.Failed)
        {
            return new FileListResult { Success = false, ErrorMessage = "File system not available" };
        }
            
        var getVolumesResponse = await SendHelper.ExecFunction(string.Format(GetVolumesMessage), mowerNode, FileSystemResponseTimeout);
        if (getVolumesResponse.Failed)
        {
            return new FileListResult { Success = false, ErrorMessage = "Could not find any volume on file system" };
        }

        var result = new FileListResult
        {
            Files = new List<FileSystemItem>(),
            Success = true
        };
            
        // Only the presence of the volumes and length keys is checked. The volume actually listed
        // is the caller's volumeHandle.
        if (!getVolumesResponse.ContainsKey(VolumesValue) || !getVolumesResponse.ContainsKey("length"))
        {
            return new FileListResult { Success = false, ErrorMessage = "Wrong format on get volumes return parameter. Expected volumes and length." };
        }

        var openListingResponse = await SendHelper.ExecFunction(string.Format(OpenListingMessage, volumeHandle, filter), mowerNode, FileSystemResponseTimeout);
        if (openListingResponse.Failed)
        {
            return new FileListResult { Success = false, ErrorMessage = $"Could not open listing with volume handle:{volumeHandle}" };

        }

        if (!openListingResponse.ContainsKey(ListingHandleValue))
        {
            return new FileListResult { Success = false, ErrorMessage = "Wrong format on open listing return parameter. Expected listing." };
        }

        // Handle used by every ReadListing call and by the close in the finally block.
        var listingHandle = Convert.ToUInt32(openListingResponse[ListingHandleValue].Value);

        try
        {
            IResponse readListingItemsResponse;

            // Each ReadListing call returns one entry. A failed response ends the loop and is
            // treated as the end of the listing, not as an error, while an entry missing any field
            // aborts the whole list.
            do
            {
                readListingItemsResponse = await SendHelper.ExecFunction(string.Format(ReadListingMessage, listingHandle), mowerNode, FileSystemResponseTimeout);
                if (!readListingItemsResponse.Failed)
                {
                    if (!readListingItemsResponse.ContainsKey(ListingTypeValue) || !readListingItemsResponse.ContainsKey(ListingSizeValue) || !readListingItemsResponse.ContainsKey(ListingPathValue))
                    {
                        return new FileListResult { Success = false, ErrorMessage = "Wrong format on file system listing item. Expected type, size and path." };
                    }
                    // The type is converted through int into FileSystemItemType, and the size is
                    // converted to uint.
                    result.Files.Add(new FileSystemItem
                    {
                        Type = (FileSystemItemType)Convert.ToInt32(readListingItemsResponse[ListingTypeValue].Value),
                        Size = Convert.ToUInt32(readListingItemsResponse[ListingSizeValue].Value),
                        Path = readListingItemsResponse[ListingPathValue].Value
                    });
                }

                // Cancellation is checked after every entry, so at most one more ReadListing is
                // sent after it is requested.
                if (cancel.IsCancellationRequested)
                {
                    return new FileListResult
                    {
                        Success = false,
                        ErrorMessage = "Get file list operation was canceled"
                    };
                }

            } while (!readListingItemsResponse.Failed && !cancel.IsCancellationRequested);
        }
        finally
        {
            // The listing is closed on every path once its handle exists. A failed close marks the
            // accumulated result as failed.
            var closeListingResponse = await SendHelper.ExecFunction(string.Format(CloseListingMessage, listingHandle), mowerNode, FileSystemResponseTimeout);
            if (closeListingResponse.Failed)
            {
                result.Success = false;
                result.ErrorMessage = $"Could not close listing with handle:{listingHandle}";
            }
        }
            

        return result;
    }

    /// <summary>
    /// Same open, read loop and close sequence as GetTextFromFile, but the raw bytes are collected
    /// into a MemoryStream instead of decoded text.
    /// </summary>
    public async Task<StreamResult> Read(string path, CancellationToken cancel)
    {
        var mowerNode = await GetMowerNode();
        if (mowerNode == null)
        {
            return new StreamResult { Success = false, ErrorMessage = "Could not find Main-node or MainInstaller-node" };
        }

        var response = await SendHelper.ExecFunction(string.Format(OpenReadonlyFileMessage, path), mowerNode, FileSystemResponseTimeout);
        if (response.Failed)
        {
            return new StreamResult { Success = false, ErrorMessage = "Could not open file: " + path };
        }

        var fileResult = new StreamResult();
        if (response.TryGetValue(FileHandleValue, out var value))
        {
            var fileHandle = Convert.ToUInt32(value.Value);
            try
            {
                // The stream is handed to the caller through StreamResult.Stream when the read
                // succeeds.
                var ms = new MemoryStream();
                var fileData = await SendHelper.Get<byte[]>(string.Format(ReadFilePartMessage, fileHandle, _maxPayloadSize), FileDataValue, mowerNode, timeoutMs: FileSystemResponseTimeout);

                while (!cancel.IsCancellationRequested && fileData is not null && fileData.Length > 0)
                {
                    // The cancellation token is passed on to WriteAsync as well as checked by the
                    // loop.
                    await ms.WriteAsync(fileData, 0, fileData.Length, cancel);

                    fileData = await SendHelper.Get<byte[]>(string.Format(ReadFilePartMessage, fileHandle, _maxPayloadSize), FileDataValue, mowerNode, timeoutMs: FileSystemResponseTimeout);
                }

                if (cancel.IsCancellationRequested)
                {
                    return new StreamResult
                    {
                        Success = false,
                        ErrorMessage = "Read operation was canceled"
                    };
                }

                fileResult.Success = true;
                // Rewinds the stream so the caller reads from the first byte.
                ms.Position = 0;
                fileResult.Stream = ms;
            }
            finally
            {
                response = await SendHelper.ExecFunction(string.Format(CloseFileMessage, fileHandle), mowerNode, FileSystemResponseTimeout);
                if (response.Failed)
                {
                    fileResult.Success = false;
                    fileResult.ErrorMessage = "Failed to close file after reading";
                }
            }
        }
        else
        {
            fileResult.Success = false;
            fileResult.ErrorMessage = "Error reading file: " + path;
        }
        return fileResult;
    }

    /// <summary>
    /// Copies the input stream from its current position to its end into a file opened for writing,
    /// one payload-sized chunk per Write call, and closes the handle afterwards.
    /// </summary>
    public async Task<StreamResult> Write(Stream stream, string path, CancellationToken cancel)
    {
        var mowerNode = await GetMowerNode();
        if (mowerNode == null)
        {
            return new StreamResult { Success = false, ErrorMessage = "Could not find Main-node or MainInstaller-node" };
        }

        var response = await SendHelper.ExecFunction(string.Format(OpenWriteFileMessage, path), mowerNode, FileSystemResponseTimeout);
        if (response.Failed)
        {
            return new StreamResult { Success = false, ErrorMessage = "Could not open file: " + path };
        }

        var fileResult = new StreamResult();
        if (response.TryGetValue(FileHandleValue, out var value))
        {
            var fileHandle = Convert.ToUInt32(value.Value);
            try
            {
                var written = 0;
                // Only the bytes after the current position are sent: Length 1000 with Position
                // 200 gives 800 bytes.
                var length = stream.Length - stream.Position;
                // The body runs at least once, so an empty remainder still sends one Write with
                // length 0 and empty data.
                do
                {
                    var bytesToWrite = GetPacketSize(length, written, _maxPayloadSize);
                    var data = new byte[bytesToWrite];
                    // The count comes from the ReadAsync result, and only the bytes actually read
                    // are sent.
                    var read = await stream.ReadAsync(data, 0, bytesToWrite, cancel);
                    written += read;
                    bytesToWrite = read;
                    // Hex-encodes only the bytes actually read and drops BitConverter's dash
                    // separators.
                    var dataString = BitConverter.ToString(data, 0, read).Replace("-", string.Empty);

                    response = await SendHelper.ExecFunction(string.Format(WriteFilePartMessage, fileHandle, bytesToWrite, dataString), mowerNode, FileSystemResponseTimeout);
                    // An early return here still goes through the finally block that closes the
                    // file.
                    if (response.Failed)
                    {
                        return new StreamResult
                        {
                            Success = false,
                            ErrorMessage = "Write operation failed"
                        };
                    }

                } while (written < length && !cancel.IsCancellationRequested);
                    
                if (cancel.IsCancellationRequested)
                {
                    return new StreamResult
                    {
                        Success = false,
                        ErrorMessage = "Write operation was canceled"
                    };
                }

                fileResult.Success = true;
            }
            finally
            {
                // The file is closed on every path once its handle exists. A failed close marks
                // the result as failed even after all chunks were written.
                response = await SendHelper.ExecFunction(string.Format(CloseFileMessage, fileHandle), mowerNode, FileSystemResponseTimeout);
                if (response.Failed)
                {
                    fileResult.Success = false;
                    fileResult.ErrorMessage = "Failed to close file after writing";
                }
            }
        }
        else
        {
            fileResult.Success = false;
            fileResult.ErrorMessage = "Error writing to file: " + path;
        }
        return fileResult;
    }
        
    /// <summary>
    /// Returns the smaller of the remaining byte count and max. For length 300 and max 128,
    /// successive calls give 128, 128 and then 44.
    /// </summary>
    private static int GetPacketSize(long length, int written, int max)
    {
        var remaining = (int)(length - written);
        if (remaining >= max)
        {
            return max;
        }
        return remaining;
    }

    /// <summary>
    /// Probes each node with a version-string call, so every file operation costs one or two extra
    /// round trips before its own calls. Null means neither node answered.
    /// </summary>
    private async Task<MowerNode?> GetMowerNode()
    {
        if (await NodeExists(_mainNode))
        {
            return _mainNode;
        }

        if (await NodeExists(_mainInstaller))
        {
            return _mainInstaller;
        }

        return null;
    }

    /// <summary>
    /// A node counts as present when its version-string call does not fail.
    /// </summary>
    private async Task<bool> NodeExists(IMowerNode mowerNode)
    {
        var versionStringResponse = await SendHelper.ExecFunction(GetVersionStringMessage, mowerNode);
        return versionStringResponse.Failed is false;
    }
}
