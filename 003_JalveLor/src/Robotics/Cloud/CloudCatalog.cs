/*
 * Keeps a named catalog of downloadable resources mirrored in a folder under the working
 * directory. The folder holds a _catalog.json file that stores the catalog version, the languages
 * to synchronize and the resource list. A catalog is built by one of the two static loaders, which
 * read the local file, register a language and then either start a repeating background poll or
 * run a single update. Each update asks RoboticCatalog for the remote version and, when it is
 * newer, fetches the resource list, raises add and change events and hands downloads for the
 * synchronized languages to one of three ResourceLoader instances by type. It then waits on a
 * shared semaphore until the pending-download count drops, deletes files of resources no longer
 * listed and rewrites the local file. Every file path is resolved and checked to lie inside the
 * catalog folder before use.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Newtonsoft.Json;
using JalveLor.Robotics.Cloud.Authentication;


namespace JalveLor.Robotics.Cloud
{
    public class Catalog
    {

        private readonly string _workingDirectory;
        /// <summary>
        /// Current resource list; it is emptied and refilled as a whole whenever a local or remote
        /// list is taken over, and lookups by Id scan it linearly.
        /// </summary>
        private readonly ConcurrentBag<CatalogResource> _entries = new ConcurrentBag<CatalogResource>();
        /// <summary>
        /// Starts with one free slot; UpdateAsync tries to take it for 1 ms, and ResourceLoaded
        /// gives it back when the pending count falls below one, which lets OnVersionChangedAsync
        /// wait for a batch of downloads to finish.
        /// </summary>
        private readonly SemaphoreSlim _waitForLoad = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Polled with a one-second timeout while the user is signed out, so the background loop
        /// rechecks the sign-in state at least once a second.
        /// </summary>
        private readonly AutoResetEvent _waitSignIn = new AutoResetEvent(false);
        /// <summary>
        /// Its token ends the background sync loop and is passed to the tasks started here.
        /// </summary>
        private readonly CancellationTokenSource _close = new CancellationTokenSource();
        private readonly UserProfile _user;
        private readonly ResourceLoader _mediaLoader;
        private readonly ResourceLoader _firmwareLoader;
        private readonly ResourceLoader _miscLoader;
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Languages whose resources are downloaded; entries added through AddLanguageSync are
        /// stored in lower case, and the list is written into _catalog.json with every save.
        /// </summary>
        private readonly List<string> _languages = new List<string>();
        /// <summary>
        /// Count of queued downloads not yet reported by a loader; DownloadResource raises it and
        /// ResourceLoaded lowers it.
        /// </summary>
        private int _pendingLoads;
        private int _refreshInterval;
        /// <summary>
        /// While set, a language-triggered sync is skipped and the polling loop waits before
        /// starting its pass.
        /// </summary>
        private bool _isSynchronizing;

        /// <summary>
        /// Raised by ResourceLoaded for each resource a loader reports as finished.
        /// </summary>
        public event EventHandler<CatalogResource>? ResourceDownloaded;

        /// <summary>
        /// Raised during a sync for each listed resource whose Id is not yet held, before its
        /// download is queued.
        /// </summary>
        public event EventHandler<CatalogResource>? ResourceAdded;

        /// <summary>
        /// Raised after a resource dropped from the remote list has had its local file deleted; not
        /// raised when no file existed.
        /// </summary>
        public event EventHandler<CatalogResource>? ResourceRemoved;

        /// <summary>
        /// Raised when a listed resource has a higher Version than the held entry with the same Id.
        /// </summary>
        public event EventHandler<ResourceChangedEventArgs>? ResourceChanged;



        /// <summary>
        /// Returns a copy, so callers cannot change the internal list through it.
        /// </summary>
        public string[] SynchronizedLanguges { get => _languages.ToArray(); }

        public int RefreshInterval
        {
            get => _refreshInterval;
            set
            {
                // Values of 5000 or less are ignored and the previous interval is kept; the field
                // starts at 0, so the polling loop waits no time between passes until a larger
                // value is set. For example, setting 3000 leaves 0, and setting 6000 stores 6000.
                if (value > 5000) _refreshInterval = value;
            }
        }

        public string Name { get; private set; }

        public int Version { get; private set; }

        /// <summary>
        /// All three loaders share the working directory and user and report completion to
        /// ResourceLoaded; the list starts with "all", which ReadLocalCatalog replaces when a local
        /// file is found.
        /// </summary>
        private Catalog(string workingDirectory, string name, UserProfile user)
        {
            _workingDirectory = workingDirectory;
            _user = user;
            _mediaLoader = new ResourceLoader(this, workingDirectory, user);
            _firmwareLoader = new ResourceLoader(this, workingDirectory, user);
            _miscLoader = new ResourceLoader(this, workingDirectory, user);

            _mediaLoader.ResourceLoaded += ResourceLoaded;
            _firmwareLoader.ResourceLoaded += ResourceLoaded;
            _miscLoader.ResourceLoaded += ResourceLoaded;
            _languages.Add("all");
            Name = name;
        }

        /// <summary>
        /// The local file is read before the language is added, because ReadLocalCatalog clears the
        /// language list and would otherwise drop it. The language is added without its own sync
        /// since BeginSync starts the repeating poll right after.
        /// </summary>
        public static Catalog LoadCatalog(
            string workingDirectory, string name, string language, Action<CatalogResource>? onLoad, Action<CatalogResource?, Exception>? onError, UserProfile user)
        {
            Catalog instance = new Catalog(workingDirectory, name, user);
            instance.ReadLocalCatalog();
            instance.AddLanguageSync(language, false);
            instance.BeginSync(onLoad, onError);
            return instance;
        }

        /// <summary>
        /// Same steps as LoadCatalog, but runs one awaited update on a thread-pool task instead of
        /// starting the polling loop, so the returned catalog has already taken over any newer
        /// remote version.
        /// </summary>
        public static async Task<Catalog> LoadCatalogAsync(
            string workingDirectory, string name, string language, Action<CatalogResource>? onLoad, Action<CatalogResource?, Exception>? onError, UserProfile user, CancellationToken cancel)
        {
            return await Task.Run(async () =>
            {
                Catalog instance = new Catalog(workingDirectory, name, user);
                instance.ReadLocalCatalog();
                instance.AddLanguageSync(language, false);
                await instance.UpdateAsync(onLoad, onError, cancel);
                return instance;
            }, cancel);
        }

        /// <summary>
        /// Language matching ignores case, so "EN" is ignored when "en" is listed. The new language
        /// is saved to _catalog.json at once with the current entries and version; the optional
        /// sync passes the current Version, so the remote list is fetched and resources in the new
        /// language are queued without the version check in UpdateAsync.
        /// </summary>
        public void AddLanguageSync(string language, bool triggerSynchronization = true)
        {
            // Stop if language is already in the list
            if (_languages.FindIndex(s => s.ToLower() == language.ToLower()) >= 0) return;

            // Update list of synchronized languages
            _languages.Add(language.ToLower());

            UpdateLocalCatalog(_entries.ToArray(), Version);

            try
            {
                // Trigger catalog synchronization if requested.
                if (triggerSynchronization)
                {
                    // Runs with no callbacks, so its results reach callers through the events
                    // alone.
                    _ = Task.Run(async () =>
                    {
                        // Skips this sync when another is already running; the flag is taken in one
                        // atomic step.
                        if (Interlocked.CompareExchange(ref _isSynchronizing, true, false)) return;

                        try
                        {
                            await OnVersionChangedAsync(Version, null, null, _close.Token);
                        }
                        finally
                        {
                            // Cleared in finally so a failed sync does not keep later passes
                            // waiting.
                            _isSynchronizing = false;
                        }
                    }, _close.Token);
                }
            }
            catch (TaskCanceledException)
            {
                // Intentionally ignore
            }
        }


        /// <summary>
        /// Matching ignores case as in AddLanguageSync; only the saved language list changes, and
        /// files already downloaded for that language stay on disk.
        /// </summary>
        public void RemoveLanguageSync(string language)
        {
            // Stop if language is not in  the list
            int index = _languages.FindIndex(s => s.ToLower() == language.ToLower());
            if (index < 0) return;

            // Update list of synchronized languages
            _languages.RemoveAt(index);

            UpdateLocalCatalog(_entries.ToArray(), Version);
        }

        /// <summary>
        /// Uploads through RoboticCatalog; the local entries are not changed here.
        /// </summary>
        public async Task AddOrUpdateResource(CatalogResource resource, Stream source, CancellationToken cancel)
        {
            await RoboticCatalog.AddResource(_user, Name, resource, source, cancel);
        }

        public CatalogResource[] GetResources(string key)
        {
            // Key matching ignores case; several entries may share a key.
            return _entries.Where(e => e.Key.ToLower() == key.ToLower()).ToArray();
        }

        public CatalogResource? GetFirstResource(string key)
        {
            // Returns null when no entry has the key; with several matches, the one returned
            // depends on the bag's enumeration order.
            return _entries.FirstOrDefault(e => e.Key.ToLower() == key.ToLower());
        }

        /// <summary>
        /// True only when the Id is held, the built path stays inside the catalog folder and the
        /// file exists; each failed check logs a warning except a missing file.
        /// </summary>
        public bool ExistsLocally(CatalogResource resource)
        {
            // Ignore if resource  is null.
            if (resource == null) return false;

            // Ignore if resource id does not exists in local catalog.
            if (_entries.FirstOrDefault(x => x.Id == resource.Id) == null)
            {
                _log?.Warn($"Attempted to access resource {resource.Id} which did not exist in catalog {Name}.");
                return false;
            }

            if (!TryGetResourceFile(resource, out string path))
            {
                _log?.Warn($"Resource {resource.Id} in catalog {Name} resolves to a path outside the catalog folder.");
                return false;
            }

            return File.Exists(path);
        }

        /// <summary>
        /// Builds &lt;working&gt;/&lt;Name&gt;/&lt;Key&gt;/&lt;Id&gt;.&lt;Extension&gt; and accepts
        /// it only if the resolved path starts with the resolved catalog folder and is longer.
        /// Example: working "/data", Name "cat", Key "img", Id "a1", Extension "png" gives
        /// "/data/cat/img/a1.png", accepted; Key "../x" resolves to "/data/x/a1.png", rejected. The
        /// path is set even when false, and any exception during resolution counts as rejection.
        /// </summary>
        private bool TryGetResourceFile(CatalogResource resource, out string path)
        {
            string folder = $"{_workingDirectory}{Path.DirectorySeparatorChar}{Name}{Path.DirectorySeparatorChar}";
            path = $"{folder}{resource.Key}{Path.DirectorySeparatorChar}{resource.Id}.{resource.Extension}";
            try
            {
                string root = Path.GetFullPath(folder);
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.Ordinal) && full.Length > root.Length;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string for a null resource, an unknown Id or a rejected path; otherwise
        /// returns the file path, downloading the file first when it is absent.
        /// </summary>
        public async Task<string> GetResourcePathAsync(CatalogResource? resource, CancellationToken cancel)
        {
            // Ignore if resource  is null.
            if (resource == null) return string.Empty;

            // Ignore if resource id does not exists in local catalog.
            if (_entries.FirstOrDefault(x => x.Id == resource.Id) == null)
            {
                _log?.Warn($"Attempted to access resource {resource.Id} which did not exist in catalog {Name}.");
                return string.Empty;
            }
            if (!TryGetResourceFile(resource, out string destFile))
            {
                _log?.Warn($"Resource {resource.Id} in catalog {Name} resolves to a path outside the catalog folder.");
                return string.Empty;
            }

            // Used as a one-shot signal: it is taken at once, so the second wait below cannot pass
            // until the semaphore is released, and it is handed to the loader inside the queued
            // item.
            SemaphoreSlim _wait = new SemaphoreSlim(1, 1);
            _wait.Wait( cancel);

            if (!File.Exists(destFile))
            {
                DownloadResource(new ResourceLoader.QueuedResource(resource, _wait, null, null, cancel));
                await _wait.WaitAsync(cancel);
            }
            return destFile;
        }

        /// <summary>
        /// Starts the repeating poll on a background task and returns at once; each pass waits for
        /// a valid user, takes the sync flag, runs UpdateAsync, then sleeps for RefreshInterval.
        /// </summary>
        private void BeginSync(Action<CatalogResource>? onLoad, Action<CatalogResource?, Exception>? onError)
        {
            try
            {
                _ = Task.Run(async () =>
                {
                    while (!_close.IsCancellationRequested)
                    {
                        // Wait until user is signed in
                        while (!_close.IsCancellationRequested && UserProfile.IsNullOrExpired(_user))
                        {
                            _waitSignIn.WaitOne(1000);
                        }
                        Exception? bufferedException = null;
                        try
                        {
                            // Waits while a language sync runs, then takes the flag for this pass.
                            while (Interlocked.CompareExchange(ref _isSynchronizing, true, false)) await Task.Delay(100);
                            // Errors from the update itself are logged, so the loop goes on to the
                            // next pass.
                            try
                            {
                                await UpdateAsync(onLoad, onError, _close.Token);
                            }
                            catch (Exception ex)
                            {
                                _log?.Error(ex);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions raised outside the update are kept and rethrown after the
                            // delay with their original stack trace; nothing inside the task
                            // catches that rethrow, so it ends the loop.
                            bufferedException = ex;
                        }
                        finally
                        {
                            // Cleared before the delay so a language-triggered sync can run during
                            // the wait.
                            _isSynchronizing = false;
                            await Task.Delay(RefreshInterval);
                            if (bufferedException != null)
                            {
                                ExceptionDispatchInfo ex = ExceptionDispatchInfo.Capture(bufferedException);
                                ex.Throw();
                            }
                        }
                    }
                }, _close.Token);
            }
            catch (TaskCanceledException)
            {
                // Intentionally ignore
            }
        }

        /// <summary>
        /// Handler for all three loaders. When the last pending download reports in, it frees
        /// _waitForLoad so the wait in OnVersionChangedAsync can return; for example, three queued
        /// downloads count down 3, 2, 1, 0, and only the third report releases it.
        /// </summary>
        private void ResourceLoaded(object? sender, CatalogResource e)
        {
            ResourceDownloaded?.Invoke(this, e);
            if (--_pendingLoads < 1) // Final resource has been downloaded
            {
                _waitForLoad.Release();
            }
        }

        /// <summary>
        /// Looks for a subfolder named exactly as the catalog that holds _catalog.json. A missing
        /// file, or one that fails to parse, leaves the constructor defaults in place; errors are
        /// logged, not thrown.
        /// </summary>
        private void ReadLocalCatalog()
        {
            try
            {
                foreach (var dir in Directory.GetDirectories(_workingDirectory))
                {
                    string sharedCatalogFile = $"{dir}{Path.DirectorySeparatorChar}_catalog.json";
                    if (Path.GetFileName(dir) != Name || !File.Exists(sharedCatalogFile))
                    {
                        continue;
                    }

                    try
                    {
                        // Only this catalog's own folder is read; its _catalog.json replaces the
                        // version, languages and entries.
                        LocalCatalog localCatalog = JsonConvert.DeserializeObject<LocalCatalog>(File.ReadAllText(sharedCatalogFile));

                        // Update version and language support  information.
                        Version = localCatalog.Version;
                        _languages.Clear();
                        _languages.Add("ALL");
                        _languages.AddRange(localCatalog.Languages);

                        // Remove all known entries
                        while (_entries.TryTake(out CatalogResource result)) ;

                        // Add the new entries 
                        foreach (var e in localCatalog.Resources)
                        {
                            _entries.Add(e);
                        }
                    }
                    catch (Exception ex)
                    {
                        _log?.Error(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
            }
        }

        /// <summary>
        /// A remote version equal to or lower than the local one ends the pass without changes:
        /// local 4 with remote 4 does nothing, while remote 5 starts a full sync. A
        /// TaskCanceledException is swallowed, so the caller sees a normal completion.
        /// </summary>
        private async Task UpdateAsync(Action<CatalogResource>? resourceLoaded, Action<CatalogResource?, Exception>? resourceError, CancellationToken cancel)
        {
            try
            {
                // Execute on a background thread
                await Task.Run(async () =>
                {
                    // Wait 1ms before executing. If you are waiting for loaded event handler to be executed.
                    _waitForLoad.Wait(1);

                    // Compare local version to catalog version. Synchronize if changed
                    int version = await RoboticCatalog.GetVersionAsync(_user, Name, cancel);
                    if (version <= Version) return;

                    // The version has been updated, synchronize catalog.
                    await OnVersionChangedAsync(version, resourceLoaded, resourceError, cancel);
                }, cancel);
            }
            catch (TaskCanceledException)
            {
                // Intentionally ignore
            }
        }

        /// <summary>
        /// Events are raised against the entries held before this pass. Unreferenced files are
        /// removed before UpdateLocalCatalog replaces the entries, because in the reverse order the
        /// entries would already equal the new list and nothing would be found to delete. An empty
        /// remote list skips events and downloads but still deletes every held file and saves an
        /// empty catalog. Version is set last, after the file is written with latestVersion.
        /// </summary>
        private async Task OnVersionChangedAsync(int latestVersion, Action<CatalogResource>? onLoad, Action<CatalogResource?, Exception>? onError, CancellationToken cancel)
        {
            // Async - wait for resources.
            var resources = await RoboticCatalog.GetResources(_user, Name, cancel);
            if (resources.Length > 0)
            {
                // Notify about changes and download resources
                foreach (var resource in resources)
                {
                    // Notify when an entry is added or updated after synchronization.
                    var existing = _entries.FirstOrDefault(x => x.Id == resource.Id);
                    if (existing != null)
                    {
                        if (existing.Version < resource.Version)
                        {
                            ResourceChanged?.Invoke(this,
                                new ResourceChangedEventArgs(existing, resource));
                        }
                    }
                    else
                    {
                        ResourceAdded?.Invoke(this, resource);
                    }

                    // Load resources in the specified languages.
                    if (resource.Language != null && _languages.IndexOf(resource.Language.ToLower()) > -1)
                    {
                        // Only resources whose lower-cased language is in the list are queued;
                        // resources with no language are not downloaded here.
                        LoadResource(resource, onLoad, onError, cancel);
                    }
                }

                // Wait for download to complete.
                if (_pendingLoads > 0)
                    await _waitForLoad.WaitAsync(cancel);
            }

            // Update list of resources and remove unreferenced resources
            RemoveUnreferencedResources(resources);

            // Save locally
            UpdateLocalCatalog(resources, latestVersion);

            // Update version information.
            Version = latestVersion;
        }

        /// <summary>
        /// Replaces the in-memory entries first, then writes them with the given version and the
        /// current languages; write failures are only logged, so memory and file can differ
        /// afterwards.
        /// </summary>
        private void UpdateLocalCatalog(CatalogResource[] newResources, int catalogVersion)
        {
            // Renew catalog
            while (_entries.TryTake(out CatalogResource result)) ;
            foreach (var e in newResources)
            {
                _entries.Add(e);
            }

            // Build catalog folder and file paths
            string folder = $"{_workingDirectory}{Path.DirectorySeparatorChar}{Name}{Path.DirectorySeparatorChar}";
            string sharedCatalogFile = $"{folder}_catalog.json";

            // Write catalog to file
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                var obj = new LocalCatalog(catalogVersion, newResources, _languages.ToArray());
                var json = JsonConvert.SerializeObject(obj);

                File.WriteAllText(sharedCatalogFile, json);
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
            }
        }

        /// <summary>
        /// Compares by Id against the entries still held; files that resolve outside the catalog
        /// folder are skipped with a warning rather than deleted.
        /// </summary>
        private void RemoveUnreferencedResources(CatalogResource[] newResources)
        {
            foreach (var resource in _entries)
            {
                if (newResources.FirstOrDefault(x => x.Id == resource.Id) == null)
                {
                    if (!TryGetResourceFile(resource, out string path))
                    {
                        _log?.Warn($"Resource {resource.Id} in catalog {Name} resolves to a path outside the catalog folder.");
                        continue;
                    }
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                        ResourceRemoved?.Invoke(this, resource);
                    }
                }
            }
        }

        /// <summary>
        /// The download is skipped when a held entry with the same Id has an equal or higher
        /// Version and the listed resource's file exists. For example, held version 2, listed 2 and
        /// file present is skipped, while listed 3 is queued. No semaphore is attached, so
        /// completion is tracked through the pending count.
        /// </summary>
        private void LoadResource(CatalogResource resource, Action<CatalogResource>? onLoad, Action<CatalogResource?, Exception>? onError, CancellationToken cancel)
        {
            // Find if resource already exists in catalog and download is ignored if version is older.
            CatalogResource? existingResource = null;
            foreach (var e in _entries)
            {
                if (e.Id == resource.Id)
                {
                    existingResource = e;
                    break;
                }
            }

            if (existingResource != null && existingResource.Version >= resource.Version && ExistsLocally(resource))
                return;

            if (!TryGetResourceFile(resource, out _))
            {
                _log?.Warn($"Resource {resource.Id} in catalog {Name} resolves to a path outside the catalog folder.");
                return;
            }

            DownloadResource(new ResourceLoader.QueuedResource(resource, null, onLoad, onError, cancel));
        }

        /// <summary>
        /// Type is compared in lower case: "media" and "firmware" go to their own loaders and any
        /// other value goes to the misc loader; every branch counts one pending load before
        /// queueing.
        /// </summary>
        private void DownloadResource(ResourceLoader.QueuedResource item)
        {
            switch (item.Resource.Type.ToLower())
            {
                case "media":
                    _pendingLoads++;
                    _mediaLoader.Load(item);
                    break;
                case "firmware":
                    _pendingLoads++;
                    _firmwareLoader.Load(item);
                    break;
                default:
                    _pendingLoads++;
                    _miscLoader.Load(item);
                    break;
            }
        }
    }

    /// <summary>
    /// Only members marked JsonProperty are serialized, so DateTime is not stored in _catalog.json.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CatalogResource
    {
        public CatalogResource(string? id, string key, string language, string extension, string type)
        {
            // A null or blank id gets a new GUID string, so every instance has an Id.
            Id = string.IsNullOrWhiteSpace(id) ? Guid.NewGuid().ToString() : id;
            Key = key;
            Language = language;
            Extension = extension;
            Type = type;
            Info = new Dictionary<string, string>();
            Target = new Dictionary<string, string>();
            // Local time at construction; since it is not serialized, it is set anew when an entry
            // is read back from JSON through this constructor.
            DateTime = System.DateTime.Now;
        }
        [JsonProperty("id", Required = Required.Always)]
        public string Id { get; private set; }

        [JsonProperty("key", Required = Required.Always)]
        public string Key { get; private set; }

        [JsonProperty("target")]
        public Dictionary<string, string> Target { get; private set; }

        [JsonProperty("info")]
        public Dictionary<string, string> Info { get; private set; }

        [JsonProperty("language")]
        public string? Language { get; private set; }

        [JsonProperty("extension", Required = Required.Always)]
        public string Extension { get; private set; }

        [JsonProperty("type")]
        public string? Type { get; private set; }

        [JsonProperty("ts")]
        public long TS { get; private set; }

        /// <summary>
        /// Compared with the held entry's Version to decide on change events and re-downloads.
        /// </summary>
        [JsonProperty("version")]
        public int Version { get; private set; }


        public System.DateTime DateTime { get; private set; }
    }


}
