using System.Text.Json;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using System.Text.Json.Nodes;
using JalveLor.Exceptions;
using NLog;

namespace JalveLor.RalretraSync;

/// <summary>
/// An implementation <seealso cref="IRalretraModelFileCache"/>
/// that caches Ralretra-definition files.
/// </summary>
public class RalretraModelFileCache : IRalretraModelFileCache, IDisposable
{
    private readonly Logger _log = LogManager.GetCurrentClassLogger();
    private readonly CancellationTokenSource _cancelOperations;
    private bool _isDisposed;
    private Dictionary<string, string> _cachedFiles;

    #region Properties

    /// <summary>
    /// Gets the working directory of this cache instance.
    /// </summary>
    public string WorkingDirectory { get; private set; }
    #endregion
    #region IRalretraModelFileCache

    /// <summary>
    /// Create a new instance of the file cache.
    /// </summary>
    /// <param name="workingDirectory">Path to local file system where Ralretra-definition files are cached.</param>
    /// <exception cref="ArgumentNullException">If the workingDirectory is a null reference.</exception>
    public RalretraModelFileCache(string workingDirectory)
    {
        // Only null is rejected here. An empty directory is caught later, because SaveToDisk and
        // PushHash check for blank.
        WorkingDirectory = workingDirectory ?? throw new ArgumentNullException(nameof(workingDirectory));
        _cancelOperations = new CancellationTokenSource();
        _cachedFiles = new Dictionary<string, string>();
        // Initialize may replace _cachedFiles with the index loaded from disk, so the empty
        // dictionary set just before is only the fallback.
        Initialize();
    }

    /// <summary>
    /// Test whether there exists a particular version of the uninitialized RALRETRA-model in the file cache.
    /// </summary>
    /// <param name="versionString">The version string being an SHA-256 checksum represented as a string.</param>
    /// <returns>True if the uninitialized RALRETRA-model file was found in the file cache. Otherwise false.</returns>
    public bool FileIsInCache(string versionString)
    {
        return _cachedFiles.ContainsKey(versionString);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        if (!_cancelOperations.IsCancellationRequested)
        {
            // Cancelling before disposing keeps IsCancellationRequested from being read on a
            // disposed source if Dispose is called twice; the _isDisposed flag covers that case.
            _cancelOperations.Cancel();
        }

        _cancelOperations.Dispose();
        _cachedFiles.Clear();
        // After disposal the dictionary is null, so lookups throw NullReferenceException, and
        // GetCacheIndexFilePath throws RalretraModelFileCacheException.
        _cachedFiles = null;
        WorkingDirectory = null;
    }

    #endregion

    #region public methods

    /// <summary>
    /// Saves a model to disk e.g. the SDK project catalog when a new model file arrives.
    /// </summary>
    /// <param name="uninitializedRalretraModel">The model to save (JSON)</param>
    /// <exception cref="RalretraModelFileCacheException">
    /// If the file cache not correctly initialized 
    /// or the file cache doesn't contain file being searched for.
    /// </exception>
    public bool SaveToDisk(UninitializedRalretraModel uninitializedRalretraModel)
    {
        if (string.IsNullOrWhiteSpace(WorkingDirectory) || uninitializedRalretraModel == null)
        {
            return false;
        }

        // The index is updated and saved before the model file is written. If the write then
        // fails, the index points at a checksum with no file, and GetModelStream and
        // ResolveModelAsync return null for it.
        AddMissingFilesToCache(uninitializedRalretraModel.Metadata);

        if (!SaveCacheIndexToFile())
        {
            return false;
        }

        var filePath = Path.Combine(
            WorkingDirectory,
            $"{uninitializedRalretraModel.Metadata.Checksum.Content}.json");
        try
        {
            File.WriteAllText(filePath, uninitializedRalretraModel.Body.ToString());
        }
        catch (Exception e)
        {
            _log.Warn($"Failed to save model '{filePath}' to disc.");
            _log.Error(e);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Pushes a pair of hash and file names to the cache index.
    /// </summary>
    /// <param name="hash">Hash/Checksum to save.</param>
    /// <param name="fileNames">Associated file names to the Hash/Checksum.</param>
    /// <returns>True if the index was presenved. Otherwise false.</returns>
    public bool PushHash(string hash, string[] fileNames)
    {
        if (string.IsNullOrWhiteSpace(WorkingDirectory))
        {
            return false;
        }

        // Existing mappings are never overwritten. The first checksum recorded for a file name
        // wins, here and in AddMissingFilesToCache.
        foreach (var fileName in fileNames)
        {
            if (!_cachedFiles.ContainsKey(fileName))
            {
                _cachedFiles[fileName] = hash;
            }
        }

        return true;
    }

    /// <summary>
    /// Stores information about what hash a version string points to on file.
    /// </summary>
    /// <returns>True if the file index was successfully stored.
    /// otherwise false.</returns>
    /// <exception cref="RalretraModelFileCacheException"></exception>
    public bool SaveCacheIndexToFile()
    {
        var cacheIndexFilePath = GetCacheIndexFilePath();
        try
        {
            File.WriteAllText(
                cacheIndexFilePath,
                JsonSerializer.Serialize(_cachedFiles));
        }
        catch (Exception e)
        {
            _log.Error(
                $"Failed to store RALRETRA-model file " +
                $"cache index file {cacheIndexFilePath}");
            _log.Error(e);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Gets an model asynchronously.
    /// </summary>
    /// <param name="versionString">The JSON Schema compatible version string.</param>
    /// <param name="cancel">Cancellation token</param>
    /// <returns>A task with an optional <seealso cref="UninitializedRalretraModel"/>.</returns>
    public async Task<UninitializedRalretraModel> GetModelAsync(
        string versionString,
        CancellationToken cancel)
    {
        if (string.IsNullOrWhiteSpace(versionString))
        {
            throw new ArgumentNullException(nameof(versionString));
        }

        UninitializedRalretraModel uninitializedRalretraModel;
        try
        {
            uninitializedRalretraModel = await ResolveModelAsync(versionString, cancel);
        }
        catch (Exception e)
        {
            _log.Error($"Failed to resolve model {versionString}");
            _log.Error(e);
            uninitializedRalretraModel = null;
        }

        return uninitializedRalretraModel;
    }

    /// <summary>
    /// Gets an model synchronously.
    /// </summary>
    /// <param name="versionString">The JSON Schema compatible version string.</param>
    /// <param name="cancel">Cancellation token</param>
    /// <returns>An optional <seealso cref="UninitializedRalretraModel"/>.</returns>
    public UninitializedRalretraModel GetModel(string versionString, CancellationToken cancel)
    {
        return GetModelAsync(versionString, cancel).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Gets a path in the local file system to where a Ralretra-definition file is stored.
    /// </summary>
    /// <param name="ralretraModel">The Ralretra-model for which to get the path to the definition file.</param>
    /// <returns>Absolute path to a file in the local file-system. Otherwise null.</returns>
    public string GetLocalFilePath(RalretraModel ralretraModel)
    {
        if (!_cachedFiles.TryGetValue(ralretraModel.Version, out var modelFile))
        {
            return null;
        }

        return Path.Combine(WorkingDirectory, $"{modelFile}.json");
    }
    #endregion

    internal bool SaveToDisk(Stream uninitializedRalretraModelStream)
    {
        if (!uninitializedRalretraModelStream.CanSeek)
        {
            _log.Error("Unseekable stream, cannot save to disk");
            return false;
        }
        // Rewinds so the deserializer reads the whole stream, even if the caller has already read
        // from it.
        uninitializedRalretraModelStream.Seek(0, SeekOrigin.Begin);
        var model = JsonSerializer.Deserialize<UninitializedRalretraModel>(uninitializedRalretraModelStream);
        return SaveToDisk(model);
    }

    internal Stream GetModelStream(string versionString)
    {
        string cacheFile = null;
        // Another cache on the same folder (such as the demo mower's) may have saved the version
        // since this one read the index.
        if (!_cachedFiles.ContainsKey(versionString))
        {
            Initialize();
        }

        if (_cachedFiles.TryGetValue(versionString, out var modelFile))
        {
            cacheFile = Path.Combine(WorkingDirectory, $"{modelFile}.json");
        }
        
        if (cacheFile != null && File.Exists(cacheFile))
        {
            try
            {
                return new FileStream(cacheFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception e)
            {
                _log.Error($"Failed to load RALRETRA-model file cache from cache {cacheFile}");
                _log.Error(e);
            }
        }

        return null;
    }

    private void Initialize()
    {
        try
        {
            if (!Directory.Exists(WorkingDirectory))
            {
                // Try to build the folder, but anticipate whatsoever that can happen.
                Directory.CreateDirectory(WorkingDirectory);
            }
        }
        catch (Exception e)
        {
            _log.Error("Failed to create working directory for RALRETRA-model file cache.");
            _log.Error(e);
        }

        var cacheIndexFilePath = GetCacheIndexFilePath();
        if (!File.Exists(cacheIndexFilePath))
        {
            return;
        }

        try
        {
            var cacheFile = File.ReadAllText(cacheIndexFilePath);
            // A file containing the JSON literal null deserializes to null. This resets the index
            // and then throws, which the general catch below logs without deleting the file.
            _cachedFiles = JsonSerializer.Deserialize<Dictionary<string, string>>(cacheFile);
            if (_cachedFiles == null)
            {
                _cachedFiles = new Dictionary<string, string>();
                throw new JalveLorException(
                    "Ralretra definition file cache empty or corrupt. (" +
                    $"{cacheIndexFilePath})");
            }
        }
        catch (JsonException)
        {
            _log.Error("Ralretra definition file cache empty or corrupt. Deleting file.");
            // Deleting the corrupt index lets the next save write a fresh one, instead of failing
            // to load on every start.
            File.Delete(cacheIndexFilePath);
        }
        catch (Exception e)
        {
            _log.Error($"Failed to load RALRETRA-model file cache index file {cacheIndexFilePath}");
            _log.Error(e);
        }
    }

    private async Task<UninitializedRalretraModel> ResolveModelAsync(
        string versionString,
        CancellationToken cancel)
    {
        var cacheFile = "";

        return await Task.Run(
            async () =>
            {
                // The version string is the key and the checksum is the value. On a miss,
                // cacheFile stays empty and File.Exists returns false.
                if (_cachedFiles.TryGetValue(versionString, out var modelFile))
                {
                    cacheFile = Path.Combine(WorkingDirectory, $"{modelFile}.json");
                }
                
                if (File.Exists(cacheFile))
                {
                    JsonNode body = null;

                    try
                    {
                        await using var stream = new FileStream(cacheFile,
                            FileMode.Open, FileAccess.Read, FileShare.Read);
                        body = await JsonNode.ParseAsync(stream, cancellationToken: cancel);
                    }
                    catch (Exception e)
                    {
                        _log.Error($"Failed to load RALRETRA-model " +
                                    $"file cache from cache {cacheFile}");
                        _log.Error(e);
                    }

                    if (body != null)
                    {
                        // The index is read a second time here. This relies on the entry not being
                        // removed between the two reads.
                        var checksum = new ModelChecksum
                        {
                            Content = _cachedFiles[versionString]
                        };
                        var metadata = new RalretraModelMetaData
                        {
                            Checksum = checksum,
                            FileNames = GetAllFilesWithSameChecksum(checksum)
                        };
                        // AsObject throws if the file holds JSON that is not an object.
                        // GetModelAsync catches that and returns null.
                        return new UninitializedRalretraModel(versionString, body.AsObject(), metadata);
                    }
                }

                return null;
            }, cancel);
    }

    private string GetCacheIndexFilePath()
    {
        if (WorkingDirectory == null)
        {
            throw new RalretraModelFileCacheException("No working directory set, " +
                                                 "RalretraModelFileCache has not been initialized");
        }

        return Path.Combine(WorkingDirectory, "cache.json");
    }

    private void AddMissingFilesToCache(RalretraModelMetaData metadata)
    {
        // ToList takes a snapshot of the file names before the loop adds entries to _cachedFiles.
        foreach (var file in metadata
                     .FileNames
                     .ToList()
                     .Where(file => !_cachedFiles.ContainsKey(file)))
        {
            _cachedFiles[file] = metadata.Checksum.Content;
        }
    }

    private string[] GetAllFilesWithSameChecksum(ModelChecksum checksum)
    {
        // This is a linear scan over the whole index, since it searches by value.
        return _cachedFiles
            .Where(x => x.Value == checksum.Content)
            .Select(x => x.Key)
            .ToArray();
    }
}

/// <summary>
/// Exception for the <seealso cref="RalretraModelFileCache"/> class.
/// </summary>
[Serializable]
public class RalretraModelFileCacheException : Exception
{
    /// <summary>
    /// Creates a new instance of the RalretraModelFileCacheException.
    /// </summary>
    /// <param name="message">The message to attach to the exception</param>
    public RalretraModelFileCacheException(string message) : base(message)
    {
    }
}
