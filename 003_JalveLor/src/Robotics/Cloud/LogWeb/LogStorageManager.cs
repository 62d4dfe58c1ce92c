/*
 * Wraps a log storage web API. It uploads log files for a user, lists, reads, pins, renames and
 * deletes them, posts parsed log statistics, and builds viewer links for uploaded files. All
 * methods share two static base URLs, which Initialize replaces after adding a trailing slash when
 * one is missing, and one static HttpClient from the singleton. Listing goes through
 * GetAllFilesForUser, and reading checks GetLogFileInfoAsync before the download. A non-success
 * status is logged with its status code and turned into false, null or an empty string rather than
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud.LogWeb
{
    public static class LogStorageManager
    {
        /// <summary>
        /// Initialize the LogStorageManager with the given API and Viewer URLS
        /// </summary>
        /// <param name="logWebApiUrl">webapi URL, needs to contain protocol, eg https. If it does not end with "/", it will be added</param>
        /// <param name="logViewerUrl">viewer URL, needs to contain protocol, eg. https. If it does not end with "/", it will be added.</param>
        public static void Initialize(string logWebApiUrl, string logViewerUrl)
        {
            // Null or blank values are stored unchanged, and later requests are built on them.
            _logWebApiUrl = AddTrailingSlashIfNeeded(logWebApiUrl);
            _logViewerUrl = AddTrailingSlashIfNeeded(logViewerUrl);
        }

        /// <summary>
        /// Uploads the given file and returns the URL to where the user can look at the log file
        /// </summary>
        /// <param name="stream">File stream to upload</param>
        /// <param name="fileName">Filename of the log file that is uploaded</param>
        /// <param name="userId">the user id of the account that is associated with the upload</param>
        public static async Task<string> UploadFileForUserAsync(Stream stream, string fileName,
            string userId, UserProfile user, CancellationToken cancellationToken)
        {
            // Upload, delete, pin, list and blob upload lower-case the user id, while read, rename
            // and statistics requests use the source as given. A null id throws
            // NullReferenceException here.
            userId = userId.ToLower();
            
            // The stream is read from its current position when the request is sent, and this
            // method does not dispose it.
            var content = new StreamContent(stream);
            
            // File name and user id are placed in the path as given, for example
            // "LogManagement/user1/upload/a.log".
            var response = await _httpClient.PostWithCredentialsAsync(_logWebApiUrl +
                                                            $"LogManagement/{userId}/upload/{fileName}", content,
                user,
                cancellationToken);
            
            if (response.IsSuccessStatusCode)
            {
                var result = JsonConvert.DeserializeObject<UploadResult>(await response.Content.ReadAsStringAsync());
                _logger.Info("Successfully stored file " + fileName + ". Uri: " + result.LogUri);
                return _logViewerUrl + "LogViewer/" + result.LogUri;
            }
            _logger.Error($"Failed to store file: file {fileName} for user {userId}. Reason: {response.StatusCode}");

            // Failure gives an empty string here but null from the blob-link upload, so callers
            // must test for the matching value.
            return string.Empty;
        }

        public static async Task<bool> DeleteFileAsync(string userId, string fileId, UserProfile userProfile, CancellationToken cancellationToken)
        {
            userId = userId.ToLower();
            // The request carries no body, and the file id in the path selects the file.
            var response = await _httpClient.PostWithCredentialsAsync(_logWebApiUrl +
                                                                      $"LogManagement/{userId}/deletefile/{fileId}",null,
                userProfile,
                cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                _logger.Error($"Failed to delete file {fileId} for user {userId}. Reason: {response.StatusCode}");
                return false;
            }
            return true;
        }

        public static async Task<bool> TogglePinnedStatusForFileAsync(bool pinned, string userId,
            string fileId, UserProfile userProfile, CancellationToken cancellationToken)
        {
            userId = userId.ToLower();
            // The flag picks the endpoint, so this sets the pin state to the given value rather
            // than flipping the current state.
            var pinnedStr = pinned ? "pinfile" : "unpinfile";
            var response = await _httpClient.PostWithCredentialsAsync(_logWebApiUrl +
                                               $"LogManagement/{userId}/{pinnedStr}/{fileId}", null, userProfile, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                _logger.Error($"Failed to toggle pin status for {fileId} for user {userId}. Reason: {response.StatusCode}");
                return false;
            }
            return true;
        }
        

        /// <summary>
        /// Returns pinned files newest first, as a list that is already enumerated.
        /// </summary>
        public static async Task<IEnumerable<LogFileInformation>> GetPinnedFilesForUserAsync(
            string userId, UserProfile userProfile, CancellationToken cancellationToken)
        {
            // End uses DateTime.UtcNow to match the UTC timestamps; the full
            // range is requested and pinned files are filtered client side.
            var allFilesInRange = await GetAllFilesForUser(userId, userProfile, DateTime.MinValue, DateTime.UtcNow, cancellationToken);
            // Null if the list request failed, as GetAllFilesForUser returns null on failure.
            return allFilesInRange?.Where(x => x.Pinned).OrderByDescending(x=>x.CreateTimestampUtc).ToList();
        }



        /// <summary>
        /// For example, eight files in range with three pinned, maxFilesToReturn 2 and
        /// includePinned false give the two newest of the five unpinned files.
        /// </summary>
        public static async Task<IEnumerable<LogFileInformation>> GetFilesForUserAsync(string userId, UserProfile userProfile, DateTime start, DateTime end, CancellationToken cancellationToken, int maxFilesToReturn = 0, bool includePinned = false)
        {
            var allForUser = await GetAllFilesForUser(userId, userProfile, start, end, cancellationToken);
            // Null here means the list request failed or the reply held no files. It is passed on
            // rather than replaced by an empty list.
            if (allForUser == null)
            {
                return null;
            }

            if (!includePinned)
            {
                // Deferred filter; it runs only when the ordering below enumerates it.
                allForUser = allForUser.Where(x => !x.Pinned);
            }

            // Zero, the default, or any negative count means no limit.
            if (maxFilesToReturn <= 0)
            {
                return allForUser.OrderByDescending(x => x.CreateTimestampUtc).ToList();
            }
            
            // Ordering before Take makes the cut keep the newest entries.
            return allForUser.OrderByDescending(x=>x.CreateTimestampUtc).Take(maxFilesToReturn).ToList();
        }
        
        public static async Task<LogReadInformation> GetFileForReadingAsync(string fileSource, string fileId,
            UserProfile userProfile, CancellationToken cancellationToken)
        {
            //Firstly get the file info to confirm this file is from the right source
            var logFileInfo =
                await GetLogFileInfoAsync(fileSource, fileId, userProfile, cancellationToken);
            // A failed info lookup ends the call before any download request is made.
            if (logFileInfo == null)
            {
                return null;
            }
            
            // The download uses the caller's fileSource, while the returned Source comes from the
            // file info.
            var response = await _httpClient.GetWithUserCredentialsAsync(_logWebApiUrl +
                                                                         $"LogManagement/{fileSource}/getfile/{fileId}",
                userProfile,
                cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // The body stream is handed to the caller inside LogReadInformation and is not
                // disposed here.
                var fileStream = await response.Content.ReadAsStreamAsync();
                return new LogReadInformation()
                {
                    Source = logFileInfo.Source, // in case the fileSource differs, always return the original source for the file
                    FileName = logFileInfo.FileName,
                    Stream = fileStream
                };
            }
            _logger.Error($"Failed to get file for reading {fileId} for user {fileSource}. Reason: {response.StatusCode}");
            return null;
        }
        
        public static async Task<bool> UpdateLogInformationIfNeededAsync(string source, string fileId, 
            IReadOnlyDictionary<string,int> logCounters,
            DateTime firstLogTimeStamp, DateTime lastLogTimeStamp, UserProfile userProfile, CancellationToken cancellationToken)
        {
            // A statistics update is posted on every call, and nothing here first checks whether
            // one is needed. Timestamps and counters are serialized as JSON in UTF-8 text.
            var content = new StringContent(JsonConvert.SerializeObject(
                    CreateLogStatistics(logCounters, firstLogTimeStamp, lastLogTimeStamp)), 
                System.Text.Encoding.UTF8, "application/json");
            var response = await _httpClient.PostWithCredentialsAsync(_logWebApiUrl +
                                                                      $"LogManagement/{source}/updatelogstats/{fileId}",
                content, userProfile, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                _logger.Error($"Failed to update log information for {fileId} for user {source}. Reason: {response.StatusCode}");
                return false;
            }

            return true;
        }

        public static async Task<bool> RenameFileAsync(string source, string fileId, string newName, UserProfile userProfile, CancellationToken cancellationToken)
        {
            // The new name is placed in the URL path as given.
            var response = await _httpClient.PostWithCredentialsAsync(_logWebApiUrl +
                                                                      $"LogManagement/{source}/renamefile/{fileId}/{newName}",null, userProfile, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                _logger.Error($"Failed to rename file for {fileId} for user {source}. New file name: {newName}. Reason: {response.StatusCode}");
                return false;
            }

            return true;
        }
        
        public static async Task<string> UploadFileForUserUsingBlobLinkAsync(
            string blobLink, string fileName, string userId, UserProfile user, 
            CancellationToken cancellationToken)
        {
            userId = userId.ToLower();
            
            // The blob link is sent as the raw body text under a JSON content type, and this
            // method does not wrap it in JSON quotes.
            var content = new StringContent(blobLink, System.Text.Encoding.UTF8, "application/json");
            
            var response = await _httpClient.PostWithCredentialsAsync(_logWebApiUrl +
                                                                      $"LogManagement/{userId}/uploadfromblob/{fileName}", content,
                user,
                cancellationToken);
            
            if (response.IsSuccessStatusCode)
            {
                var result = JsonConvert.DeserializeObject<UploadResult>(await response.Content.ReadAsStringAsync());
                _logger.Info("Successfully stored file " + fileName + ". Uri: " + result.LogUri);
                return _logViewerUrl + "LogViewer/" + result.LogUri;
            }
            _logger.Error($"Failed to store file: file {fileName} for user {userId}. Reason: {response.StatusCode}");

            // Null on failure, unlike the empty string from UploadFileForUserAsync.
            return null;
        }
        
        
        /// <summary>
        /// Copies the arguments into a new object. The counter dictionary is the caller's instance,
        /// not a copy.
        /// </summary>
        private static LogStatistics CreateLogStatistics(IReadOnlyDictionary<string, int> logCounters, DateTime firstLogTimeStamp,
            DateTime lastLogTimeStamp)
        {
            return new LogStatistics()
            {
                FirstLogTimeStamp = firstLogTimeStamp,
                LastLogTimeStamp = lastLogTimeStamp,
                LogCounters = logCounters
            };
        }
        
        private static async Task<IEnumerable<LogFileInformation>> GetAllFilesForUser(string userId, UserProfile userProfile, DateTime start, DateTime end, CancellationToken cancellationToken)
        {
            userId = userId.ToLower();
            // The dates are formatted with the invariant culture and URL-encoded, so the query
            // text does not depend on the machine locale.
            var url = $"{_logWebApiUrl}LogManagement/{userId}/list?start={Uri.EscapeDataString(start.ToString(CultureInfo.InvariantCulture))}&end={Uri.EscapeDataString(end.ToString(CultureInfo.InvariantCulture))}";
            var response = await _httpClient.GetWithUserCredentialsAsync(url, userProfile, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var files = JsonConvert.DeserializeObject<LogFileInformationModel>(await response.Content.ReadAsStringAsync());
                // A body of JSON null deserializes to null, and the null-conditional access passes
                // that on as null too.
                return files?.Files;
            }
            _logger.Error($"Failed to get all files for {userId}. Reason: {response.StatusCode}");
            // Null rather than an empty list; the public callers then return null as well.
            return null;
        }
        
        private static async Task<LogFileInformation> GetLogFileInfoAsync(string blobSource, string fileId, UserProfile userProfile, CancellationToken cancellationToken)
        {
            // The source and file id go into the path as given, and the body is read straight into
            // LogFileInformation.
            var response = await _httpClient.GetWithUserCredentialsAsync(_logWebApiUrl +
                                                                         $"LogManagement/{blobSource}/getfileinfo/{fileId}",
                userProfile,
                cancellationToken);
            
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<LogFileInformation>(await response.Content.ReadAsStringAsync());
            }
            _logger.Error($"Failed to get log file info for file {fileId} from {blobSource}. Reason: {response.StatusCode}");
            return null;
        }

        
        private static string AddTrailingSlashIfNeeded(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return url;            
            }

            if (url.EndsWith("/"))
            {
                return url;
            }
            return url + "/";
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This field is readonly, so unlike the URLs this client cannot be swapped by Initialize.
        /// </summary>
        private static readonly HttpClient _httpClient = HttpClientSingleton.GetInstance();
        /// <summary>
        /// Defaults end in "/" because request paths are appended without a leading slash.
        /// </summary>
        private static string _logWebApiUrl = "https://cloudapi.example/logwebapi/";
        private static string _logViewerUrl = "https://logviewer.example/";
    }
}
