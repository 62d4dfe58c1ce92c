using System.Globalization;
using JalveLor.Bundle;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.Cloud.BundleStorage;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using NLog;

namespace JalveLor.RalretraSync;

/// <summary>
/// A local cache of RALRETRA-model files.
/// </summary>
public class RalretraModelDictionary
{
    private readonly RalretraModelFileCache _cache;
    private readonly Logger _log = LogManager.GetCurrentClassLogger();
    private bool _downloadAllReleasedAndVerificationInProgress;

    /// <summary>
    /// Creates a new instance of the <seealso cref="RalretraModelDictionary"/> class.
    /// </summary>
    /// <param name="cache">The file cache to use.</param>
    public RalretraModelDictionary(RalretraModelFileCache cache)
    {
        _cache = cache;
    }

    /// <summary>
    /// Gets the directory path to an uninitialized RALRETRA-model file from its checksum.
    /// </summary>
    /// <param name="versionString">The ralretra model's checksum.</param>
    /// <param name="folder">The folder that contain the Ralretra-definition file.</param>
    /// <param name="timeout">The time out in milliseconds for the from the time the cancellation
    /// request is ignored.</param>
    /// <param name="cancel">A cancellation token.</param>
    /// <returns>The path as a string if the file was found. Otherwise an <seealso cref="string.Empty"/> for an empty string.</returns>
    /// <exception cref="ArgumentNullException">Thrown if the argument is <seealso langword="null"/>.</exception>
    public string ResolveFilename(
        string versionString,
        string folder,
        int timeout,
        CancellationToken cancel)
    {
        // A blank string is rejected as well as null, because an empty key could never match a
        // cache entry.
        if (string.IsNullOrWhiteSpace(versionString))
        {
            throw new ArgumentNullException(nameof(versionString));
        }

        var filePath = string.Empty;
        var model = _cache.GetModel(versionString, cancel);
        // The cloud is only asked when the cache lacks a complete model, one with both a body and
        // metadata.
        if (model?.Body == null || model.Metadata == null)
        {
            try
            {
                // This blocks on the async call. The timeout parameter is not used; only the token
                // can stop the wait.
                model = RalretraBucket.ResolveModelAsync(versionString, cancel).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                _log?.Warn($"Failed to resolve model '{versionString}' " +
                            "from repository.");
                _log?.Error(e);
            }

            if (model?.Metadata != null && model.Body != null)
            {
                // The file is named after the checksum, not the version string, so versions that
                // share a checksum share one file.
                filePath = Path.Combine(
                    folder,
                    $"{model.Metadata.Checksum.Content}.json");

                try
                {
                    if (!Directory.Exists(folder))
                    {
                        // Try to build the folder, but anticipate whatsoever that can happen.
                        Directory.CreateDirectory(folder);
                    }

                    File.WriteAllText(filePath, model.Body.ToString());
                }
                catch (Exception e)
                {
                    _log?.Warn(
                        $"Failed to save model '{filePath}' to disc.");
                    _log?.Error(e);
                    // Clearing the model skips the cache update below and makes the method return
                    // an empty string.
                    model = null;
                }
            }

            // Save disc mapping
            if (_cache != null && model != null)
            {
                // This writes the file a second time, into the cache's working directory, and
                // records the version-to-checksum mapping in the index.
                _cache.SaveToDisk(model);
            }
        }
        else
        {
            // A model taken straight from the cache is read from the cache's own file.
            filePath = Path.Combine(_cache.WorkingDirectory, $"{model.Metadata.Checksum.Content}.json");
        }

        if (model == null)
        {
            return string.Empty;
        }

        return filePath;
    }

    /// <summary>
    /// Download all Ralretra-definition files published within the given time range.
    /// </summary>
    /// <param name="destinationFolder">Which folder shall the file be downloaded into.</param>
    /// <param name="startTime">Go back in time to this date and time.</param>
    /// <param name="endTime">Go back until this data and time.</param>
    /// <param name="progress">A callback to the calling party to reply back with the current progress.</param>
    /// <param name="timeout">The operation time-out.</param>
    /// <param name="cancel">An external cancellation token.</param>
    /// <returns>A <seealso cref="DownloadResult"/> describing the outcome of the download.</returns>
    public async Task<DownloadResult> DownloadRalretraDefinitionFilesAsync(
        string destinationFolder,
        DateTime startTime,
        DateTime endTime,
        Action<int> progress,
        int timeout,
        CancellationToken cancel)
    {
        var res = new DownloadResult();
        var downloadStartTime = DateTime.Now;
        try
        {
            List<string> items;
            // An end time of DateTime.MinValue means no upper bound, so every file from the start
            // time onward is listed.
            if (endTime != DateTime.MinValue)
            {
                items = await RalretraBucket.GetHashListBetweenDatesAsync(
                    startTime,
                    endTime,
                    cancel);
            }
            else
            {
                items = await RalretraBucket.GetHashListAsync(startTime, cancel);
            }

            if (items?.Count > 0)
            {
                // Sets progress to about every tenth item; 25 items give a step of 3, so reports
                // come at indices 3, 6, 9 and so on.
                var progressStep = (int)Math.Ceiling(items.Count / 10.0);
                res.FoundFilesCount = items.Count;
                _log.Debug(
                    $"Found {res.FoundFilesCount} Ralretra-definition " +
                    "files in the Tools Cloud. Starting download to the folder: " +
                    $"{destinationFolder}");

                for (var index = 0; index < items.Count; index++)
                {
                    // Files already in the destination folder are skipped. The check looks in
                    // destinationFolder, but SaveToDisk writes into the cache's working directory,
                    // so the two only match when they are the same folder.
                    if (!File.Exists(Path.Combine(destinationFolder, $"{items[index]}.json")))
                    {
                        var model = await RalretraBucket.ResolveModelByHashNameAsync(
                            items[index],
                            cancel);
                        // A null model reaches SaveToDisk, which returns false, so it is not
                        // counted as downloaded.
                        if (_cache.SaveToDisk(model))
                        {
                            res.DownloadedFilesCount++;
                        }
                    }

                    if (progress != null)
                    {
                        // UpdateProgress hands back the callback it was given, so this
                        // reassignment never changes the delegate.
                        progress = UpdateProgress(
                            index,
                            items.Count,
                            progressStep,
                            progress);
                    }
                }

                // Success is set only after every item has been tried. Individual save failures
                // lower DownloadedFilesCount but do not clear Success.
                res.Success = true;
                res.DownloadTimeInSeconds = Convert.ToInt32(
                    (DateTime.Now - downloadStartTime).TotalSeconds);
                _log.Debug(res.ToString());
            }
            else
            {
                _log.Debug(
                    $"No models found to download from start time " +
                    $"{startTime.ToString(CultureInfo.InvariantCulture)}");
            }
        }
        catch (Exception e)
        {
            _log?.Error(
                $"Failed to download models from start time " +
                $"{startTime.ToString(CultureInfo.InvariantCulture)}");

            _log?.Error(e);

            // Any failure discards the partial counts, so callers see a default result rather than
            // a half-filled one.
            res = new DownloadResult();
        }

        return res;
    }

    /// <summary>
    /// Download all Ralretra-definition files for the verification SDK package and the released TSC package.
    /// </summary>
    /// <param name="user">Authorized user profile.</param>
    /// <param name="progress">A callback to the calling party to reply back with the current progress.</param>
    /// <param name="timeout">The operation time-out.</param>
    /// <param name="cancel">An external cancellation token.</param>
    /// <returns>A <seealso cref="DownloadResult"/> describing the outcome of the download.</returns>
    public async Task<DownloadResult> DownloadAllReleasedAndVerificationRalretraDefinitionFilesAsync(
        UserProfile user,
        Action<int> progress,
        int timeout,
        CancellationToken cancel)
    {
        // This plain flag guards against overlapping calls made in sequence. It is not atomic, so
        // two threads can both get past the check.
        if (_downloadAllReleasedAndVerificationInProgress)
        {
            _log.Warn($"{nameof(DownloadAllReleasedAndVerificationRalretraDefinitionFilesAsync)} "
                      + "already in progress");
            return new DownloadResult { Success = false };
        }

        var res = new DownloadResult();
        var destinationFolder = _cache.WorkingDirectory;
        var downloadStartTime = DateTime.Now;
        try
        {
            // The flag is set inside the try so the finally block always resets it, even when the
            // version lookup throws.
            _downloadAllReleasedAndVerificationInProgress = true;
            var allVersions = await BundleStorageServiceV2
                .Instance.GetReleasedAndVerificationSoftwarePackageVersions(
                    user,
                    cancel);

            var allVersionHashes = await RalretraBucket.GetHashListFromFileNameListAsync(
                new RalretraBucketLookupHashesBody { FileNames = allVersions }, cancel);

            if (allVersionHashes.Count > 0)
            {
                // Progress is stepped at about every twentieth item; 45 hashes give a step of 3.
                var progressStep = (int)Math.Ceiling(allVersionHashes.Count / 20.0);
                res.FoundFilesCount = allVersionHashes.Count;
                _log.Debug(
                    $"Found {res.FoundFilesCount} Ralretra-definition "
                    + $"files in the Tools Cloud. Starting download to the folder: "
                    + $"{destinationFolder}");

                for (var index = 0; index < allVersionHashes.Count; index++)
                {
                    if (!File.Exists(
                            Path.Combine(
                                destinationFolder,
                                $"{allVersionHashes[index].Hash}.json")))
                    {
                        var model = await RalretraBucket.ResolveModelByHashNameAsync(
                            allVersionHashes[index].Hash,
                            cancel);

                        if (model != null && _cache != null && _cache.SaveToDisk(model))
                        {
                            res.DownloadedFilesCount++;
                        }
                    }
                    else
                    {
                        // For a file that is already on disk, only its names are added to the
                        // index. The count goes up whenever the cache is present, even if every
                        // name was already indexed.
                        if (_cache != null
                            && _cache.PushHash(
                                allVersionHashes[index].Hash,
                                allVersionHashes[index].Files))
                        {
                            res.AlreadyDownloadedFilesCount++;
                        }
                    }

                    if (progress != null)
                    {
                        progress = UpdateProgress(
                            index,
                            allVersionHashes.Count,
                            progressStep,
                            progress);
                    }
                }

                res.Success = true;
                res.DownloadTimeInSeconds = Convert.ToInt32(
                    (DateTime.Now - downloadStartTime).TotalSeconds);
            }
            else
            {
                _log?.Debug("No models found.");
            }
        }
        catch (Exception e)
        {
            _log?.Error("Failed to download models.");

            _log?.Error(e);

            res = new DownloadResult();
        }
        finally
        {
            // The index is written even after a failure, so mappings pushed before the exception
            // are kept. PushHash alone never writes the file.
            _cache.SaveCacheIndexToFile();
            _downloadAllReleasedAndVerificationInProgress = false;
        }

        return res;
    }

    /// <summary>
    /// Reports 100 on the last index. In between it reports only at positive multiples of the step,
    /// as the integer percentage of index to total; for example index 6 of 20 gives 30.
    /// </summary>
    private static Action<int> UpdateProgress(
        int current,
        int total,
        int progressStep,
        Action<int> progress)
    {
        // With a single item, index 0 is also the last index, so one call reports 100.
        if (current >= (total - 1))
        {
            progress.Invoke(100);
        }
        else if ((current > 0) && (current % progressStep) == 0)
        {
            progress.Invoke((current * 100) / total);
        }

        return progress;
    }
}
