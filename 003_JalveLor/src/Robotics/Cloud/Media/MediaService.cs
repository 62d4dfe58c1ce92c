using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.Cloud.Exceptions;

namespace JalveLor.Robotics.Cloud.Media
{
    /// <summary>
    /// Represents a service for managing media resources.
    /// </summary>
    public class MediaService
    {
        /// <summary>
        /// The service URL of the Cloud hosted version of the Robotic catalog service
        /// </summary>
        private readonly string _serviceUrl = "https://robotics-api.example/robotic.catalog";

        /// <summary>
        /// The staging URL of the Cloud hosted version of the Robotic catalog service
        /// </summary>
        public static string ServiceStagingUrl { get; set; } = "https://catalog-staging.example";

        /// <summary>
        /// The required role for performing admin operations on the Robotic catalog service
        /// </summary>
        public const string RequiredRole = "autocheck";

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared instance; this class never disposes it.
        /// </summary>
        private readonly HttpClient _client = HttpClientSingleton.GetInstance();

        /// <summary>
        /// Set while DownloadMediaFilesAsync runs; a second call made while it is set throws.
        /// </summary>
        private bool _downloading;
        /// <summary>
        /// Serializes progress callbacks so updates to the shared MediaModel and the progress event
        /// don't interleave.
        /// </summary>
        private readonly object _progressDelegate = new object();

        /// <summary>
        /// Constructs a new instance of the <see cref="MediaService"/> class with the specified URL.
        /// </summary>
        /// <param name="url">The URL for the media service.</param>
        public MediaService(string url = default)
        {
            // Blank or relative urls keep the built-in default. An absolute one is normalized by
            // Uri and always ends with '/'.
            if (!string.IsNullOrWhiteSpace(url) && Uri.TryCreate(url, UriKind.Absolute, out var u))
            {
                _serviceUrl = u.ToString();
                _serviceUrl = _serviceUrl.EndsWith("/") ? _serviceUrl : _serviceUrl + "/";
            }
        }

        /// <summary>
        /// Event that is triggered when the download files operation starts.
        /// </summary>
        public event EventHandler DownloadFilesStarted;

        /// <summary>
        /// Event that is triggered when the download files operation is completed.
        /// </summary>
        public event EventHandler DownloadFilesCompleted;

        /// <summary>
        /// Occurs when there is progress update for file downloads.
        /// </summary>
        public event EventHandler<double> DownloadFilesProgress;

        /// <summary>
        /// Represents the URL of the service.
        /// </summary>
        public string ServiceUrl => _serviceUrl;

        /// <summary>
        /// Downloads the media catalog asynchronously.
        /// </summary>
        /// <returns>A task representing the asynchronous operation. The task result is the downloaded media catalog.</returns>
        public async Task<MediaModel> DownloadMediaCatalogAsync(UserProfile user, CancellationToken cancellationToken)
        {
            // The access check sits before the try, so its failure reaches the caller without
            // being logged or wrapped.
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);

            try
            {
                // The catalog listing is served from the base url itself.
                var response = await _client.GetWithUserCredentialsAsync(ServiceUrl, user, cancellationToken);
                return await HandleDownloadMediaCatalogResponse(response);
            }
            catch (HttpRequestException httpEx)
            {
                // This also catches the HttpRequestException thrown for a non-success status, so
                // server errors surface as MediaServiceException carrying the server's
                // statusMessage. Everything else, including cancellation, is logged and rethrown
                // unchanged.
                _logger.Error(httpEx);
                throw new MediaServiceException(httpEx.Message, httpEx);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads media files asynchronously.
        /// </summary>
        /// <param name="user">The user profile.</param>
        /// <param name="mediaModel">The media model containing the files to download.</param>
        /// <param name="destinationFolder">The folder to save the downloaded files.</param>
        /// <param name="downloadFileCheck">A function that determines whether a file should be downloaded or not.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public async Task DownloadMediaFilesAsync(UserProfile user, MediaModel mediaModel, string destinationFolder,
            Func<string, bool> downloadFileCheck, CancellationToken cancellationToken)
        {
            // Rejects a second run while one is in progress.
            if (_downloading)
            {
                throw new MediaServiceInvalidOperationException("Download media files has already started");
            }

            _downloading = true;
            FireDownloadFilesStarted();

            // File names are made distinct, so entries sharing a file download it once; progress
            // is then written to every entry with the matching blob id.
            foreach (var fileName in mediaModel.Data.Select(i => i.FileName).Distinct())
            {
                // Cancellation skips the remaining files rather than leaving the loop, so the
                // completed event still fires.
                if (!cancellationToken.IsCancellationRequested &&
                    !string.IsNullOrEmpty(fileName) &&
                    downloadFileCheck(fileName))
                {
                    try
                    {
                        var destination = System.IO.Path.Combine(destinationFolder, fileName);
                        _logger.Info("Downloading media file " + destination);

                        // The file id is the name up to the first dot: "abc.def.png" gives "abc".
                        // A name without a dot throws here, and the catch below logs it.
                        var fileId = fileName.Substring(0, fileName.IndexOf('.'));

                        await DownloadMediaFileAsync(user, fileId, destination,
                            (name, progress, completed) =>
                            {
                                // Entries match when Blob equals the file id; a null Blob makes
                                // Equals throw inside the callback.
                                lock (_progressDelegate)
                                {
                                    foreach (var mediaData in mediaModel.Data.Where(i => i.Blob.Equals(fileId)))
                                    {
                                        mediaData.DownloadProgress = progress;
                                    }

                                    // Reports the model's aggregate ProgressSize, not this file's
                                    // percentage. Handlers run while the lock is held, one at a
                                    // time.
                                    FireProgressUpdated(mediaModel.ProgressSize);
                                }
                            }, cancellationToken);
                    }
                    catch (TaskCanceledException)
                    {
                        // Task was cancelled, don't continue
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }
                }
            }

            // Reached after every file, even when some downloads failed or the run was cancelled.
            _downloading = false;
            FireDownloadFilesCompleted();
        }

        /// <summary>
        /// Downloads a media file asynchronously.
        /// </summary>
        /// <param name="fileId">The ID of the media file to download.</param>
        /// <param name="destination">The destination path where the media file will be saved.</param>
        /// <param name="onProgress">An optional callback function to report the download progress.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation, with the result indicating whether the download was successful.</returns>
        public async Task<bool> DownloadMediaFileAsync(UserProfile user, string fileId, string destination, Action<string, int, bool> onProgress, CancellationToken cancellationToken)
        {
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);

            // With the built-in base this gives ".../robotic.catalog/abc" for id "abc".
            var url = ServiceUrl + "/" + fileId;
            // Returns the download helper's result unchanged.
            return await DownloadFileService.Download(user, url, RequiredRole, destination, onProgress, cancellationToken);
        }

        /// <summary>
        /// Retrieves a binary resource file from the Robotic catalog service.
        /// </summary>
        /// <param name="user">The user requesting the resource.</param>
        /// <param name="fileId">The ID of the resource to retrieve.</param>
        /// <param name="cancellationToken">A token that can be used to cancel the operation.</param>
        /// <returns>The binary data of the resource file.</returns>
        public async Task<byte[]> GetResourceBinary(UserProfile user, string fileId, CancellationToken cancellationToken)
        {
            // As in the other calls, a failed access check throws before the try; network and
            // server errors only log and return null.
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);

            // A null or empty id returns null without sending a request.
            if (!string.IsNullOrEmpty(fileId))
            {
                try
                {
                    var url = ServiceUrl + "/" + fileId;

                    var response = await _client.GetWithUserCredentialsAsync(url, user, cancellationToken);

                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsByteArrayAsync();
                    }

                    var responseStr = await response.Content.ReadAsStringAsync();

                    // Thrown only to reach the catch below. The caller gets null, and the log
                    // shows the server's body or the reason phrase.
                    throw string.IsNullOrEmpty(responseStr)
                        ? new HttpRequestException(response.ReasonPhrase)
                        : new HttpRequestException(responseStr);
                }
                catch (Exception e)
                {
                    _logger.Error(e.Message);
                }
            }

            return null;
        }


        /// <summary>
        /// Posts a media resource with the specified media data.
        /// </summary>
        /// <param name="mediaData">The media data to be posted.</param>
        public async Task<string> BeginPostResource(UserProfile user, MediaData mediaData, CancellationToken cancellationToken)
        {
            // First half of a two-step upload: this posts the metadata and returns the server's
            // "id", which EndPostResource takes as resourceId to send the bytes. Returns null on
            // failure or when the response has no "id".
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Write);

            try
            {
                var url = ServiceUrl + "/begin";

                var response = await _client.PostJsonWithCredentialsAsync(url, mediaData, user, cancellationToken);

                if (response.IsSuccessStatusCode)
                {
                    // A body that isn't a JSON object makes JObject.Parse throw, and the catch
                    // below turns that into null.
                    var resultObject = JObject.Parse(response.Content.ReadAsStringAsync().Result);

                    return resultObject["id"]?.ToString();
                }

                var responseStr = await response.Content.ReadAsStringAsync();

                throw string.IsNullOrEmpty(responseStr)
                    ? new HttpRequestException(response.ReasonPhrase)
                    : new HttpRequestException(responseStr);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return null;
        }

        /// <summary>
        /// Posts a media resource to the specified service URL.
        /// </summary>
        /// <param name="resourceFile">The byte array representing the resource file.</param>
        public async Task<bool> EndPostResource(UserProfile user, string resourceId, byte[] resourceFile, CancellationToken cancellationToken)
        {
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Write);

            var url = ServiceUrl + "/end/" + resourceId;

            try
            {
                // A null resourceFile makes ByteArrayContent throw, and the catch turns that into
                // false.
                HttpContent content = new ByteArrayContent(resourceFile);

                var response = await _client.PostWithCredentialsAsync(url, content, user, cancellationToken);

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }

                var responseStr = await response.Content.ReadAsStringAsync();

                throw string.IsNullOrEmpty(responseStr)
                    ? new HttpRequestException(response.ReasonPhrase)
                    : new HttpRequestException(responseStr);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }


            return false;
        }

        /// <summary>
        /// Updates the description of a media file asynchronously.
        /// </summary>
        /// <param name="mediaData">The media data containing the updated description.</param>
        public async Task<bool> UpdateMediaDescriptionAsync(UserProfile user, MediaData mediaData, CancellationToken cancellationToken)
        {
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Write);

            try
            {
                // The id goes in the path, and the whole object, serialized with Newtonsoft
                // defaults, goes in the body.
                var url = ServiceUrl + "/description/" + mediaData.Id;

                var content = new StringContent(JsonConvert.SerializeObject(mediaData), Encoding.UTF8, "application/json");

                var response = await _client.PutWithUserCredentialsAsync(url, content, user, cancellationToken);

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }

                var responseStr = await response.Content.ReadAsStringAsync();

                throw string.IsNullOrEmpty(responseStr)
                    ? new HttpRequestException(response.ReasonPhrase)
                    : new HttpRequestException(responseStr);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return false;
        }

        /// <summary>
        /// Updates the binary data of a media resource.
        /// </summary>
        /// <param name="resourceId">The ID of the media resource.</param>
        /// <param name="resourceFile">The binary data of the media resource.</param>
        public async Task<bool> UpdateMediaResourceBinaryAsync(UserProfile user, string resourceId, byte[] resourceFile, CancellationToken cancellationToken)
        {
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Write);

            var url = ServiceUrl + "/binary/" + resourceId;

            try
            {
                var content = new ByteArrayContent(resourceFile);

                var response = await _client.PutWithUserCredentialsAsync(url, content, user, cancellationToken);

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }

                var responseStr = await response.Content.ReadAsStringAsync();

                // As with the other write calls, a non-success status throws into the catch and
                // yields false.
                throw string.IsNullOrEmpty(responseStr) ? new HttpRequestException(response.ReasonPhrase) : new HttpRequestException(responseStr);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return false;
        }

        /// <summary>
        /// Deletes a resource from the Robotic catalog service.
        /// </summary>
        /// <param name="user">The user profile of the user performing the deletion.</param>
        /// <param name="resourceId">The ID of the resource to be deleted.</param>
        public async Task<bool> DeleteResource(UserProfile user, string resourceId, CancellationToken cancellationToken)
        {
            try
            {
                // Unlike the other calls, the access check sits inside the try, so a denied user
                // is logged and gets false instead of an exception.
                UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Write);

                var url = ServiceUrl + "/" + resourceId;

                var response = await _client.DeleteWithUserCredentialsAsync(url, user, cancellationToken);

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }

                var responseStr = await response.Content.ReadAsStringAsync();

                throw string.IsNullOrEmpty(responseStr)
                    ? new HttpRequestException(response.ReasonPhrase)
                    : new HttpRequestException(responseStr);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return false;
        }


        /// <summary>
        /// Handles the response from the server after downloading the media catalog.
        /// </summary>
        /// <param name="response">The HTTP response message.</param>
        /// <returns>A MediaModel object containing the downloaded media catalog.</returns>
        /// <exception cref="HttpRequestException">Thrown when the response is not successful.</exception>
        private async Task<MediaModel> HandleDownloadMediaCatalogResponse(HttpResponseMessage response)
        {
            // This model is returned only on success; every failure path below throws.
            var mediaModel = new MediaModel();

            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();

                mediaModel.Data = JsonConvert.DeserializeObject<List<MediaData>>(content);
                // Records which base the catalog came from alongside its data.
                mediaModel.ServiceUrl = ServiceUrl;
            }
            else
            {
                string statusMessage;

                // A body that isn't a JSON object falls back to the reason phrase; a JSON object
                // without statusMessage gives "(unknown error)".
                try
                {
                    var dataObjects = JObject.Parse(await response.Content.ReadAsStringAsync());

                    statusMessage = dataObjects["statusMessage"]?.ToString() ?? "(unknown error)";
                }
                catch (Exception)
                {
                    throw new HttpRequestException(response.ReasonPhrase);
                }

                // The throw sits outside the try, so the catch above cannot replace the server's
                // message with the reason phrase.
                throw new HttpRequestException(statusMessage);
            }

            return mediaModel;
        }

        /// <summary>
        /// Fires the DownloadFilesStarted event.
        /// </summary>
        private void FireDownloadFilesStarted()
        {
            // Handlers run synchronously on the caller's thread, and any exception they throw
            // propagates into the download method.
            DownloadFilesStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fires an event indicating that the download of files has completed.
        /// </summary>
        private void FireDownloadFilesCompleted()
        {
            DownloadFilesCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void FireProgressUpdated(double mediaModelProgressSize)
        {
            // The argument is the model's aggregate ProgressSize and is raised from inside the
            // progress lock.
            DownloadFilesProgress?.Invoke(this, mediaModelProgressSize);
        }
    }
}
