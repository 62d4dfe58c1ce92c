using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud
{
    /// <summary>
    /// Downloads the resources of one catalog, one at a time in the order they are queued, into
    /// &lt;workingDirectory&gt;/&lt;catalog&gt;/&lt;Key&gt;/&lt;Id&gt;.&lt;Extension&gt;.
    /// </summary>
    public class ResourceLoader
    {
        /// <summary>
        /// A resource waiting for download, with who to tell when it is done: onLoad on success,
        /// onError on failure, and the wait semaphore released either way.
        /// </summary>
        public class QueuedResource
        {
            public QueuedResource(CatalogResource resource, SemaphoreSlim? wait, Action<CatalogResource>? onLoad,
                Action<CatalogResource?, Exception>? onError, CancellationToken cancel)
            {
                Resource = resource;
                Wait = wait;
                OnLoad = onLoad;
                OnError = onError;
                Cancel = cancel;
            }

            public CatalogResource Resource { get; }
            public SemaphoreSlim? Wait { get; }
            public Action<CatalogResource>? OnLoad { get; }
            public Action<CatalogResource?, Exception>? OnError { get; }
            public CancellationToken Cancel { get; }
        }

        private readonly Catalog _catalog;
        private readonly string _workingDirectory;
        private readonly UserProfile _user;
        private readonly SemaphoreSlim _oneAtATime = new SemaphoreSlim(1, 1);
        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Raised when a queued resource is done, whether it downloaded or failed, so that every
        /// queued item is counted off once.
        /// </summary>
        public event EventHandler<CatalogResource>? ResourceLoaded;

        public ResourceLoader(Catalog catalog, string workingDirectory, UserProfile user)
        {
            _catalog = catalog;
            _workingDirectory = workingDirectory;
            _user = user;
        }

        public void Load(QueuedResource item)
        {
            _ = Task.Run(async () =>
            {
                await _oneAtATime.WaitAsync();
                try
                {
                    var resource = item.Resource;
                    string destFile = Path.Combine(_workingDirectory, _catalog.Name, resource.Key, $"{resource.Id}.{resource.Extension}");
                    Directory.CreateDirectory(Path.GetDirectoryName(destFile)!);
                    if (!await RoboticCatalog.DownloadResourceAsync(_user, _catalog.Name, resource, destFile, item.Cancel))
                    {
                        throw new IOException($"Resource {resource.Id} of catalog {_catalog.Name} could not be downloaded.");
                    }
                    item.OnLoad?.Invoke(resource);
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                    item.OnError?.Invoke(item.Resource, ex);
                }
                finally
                {
                    _oneAtATime.Release();
                    item.Wait?.Release();
                    ResourceLoaded?.Invoke(this, item.Resource);
                }
            });
        }
    }
}
