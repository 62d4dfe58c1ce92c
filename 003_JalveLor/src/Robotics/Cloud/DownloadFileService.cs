using NLog;
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud
{
    /// <summary>
    /// Downloads files with user credentials; failures are logged and reported as false or null
    /// rather than thrown, except the access check.
    /// </summary>
    public static class DownloadFileService
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();
        private static HttpClient _client = HttpClientSingleton.GetInstance();

        /// <summary>
        /// Downloads a file from given URL and save it on the disk.
        /// </summary>
        /// <param name="user">The user credentials used to make the request</param>
        /// <param name="fileUrl">The URL where the file is located</param>
        /// <param name="requiredRole">The role required for this request</param>
        /// <param name="destFile">The file path where the file should be saved</param>
        /// <param name="onProgress">Callback containing a progress report in percent</param>
        /// <returns>TRUE if the file was successfully downloaded, FALSE otherwise</returns>
        public static async Task<bool> Download(UserProfile user, string fileUrl, string requiredRole, string destFile, Action<string, int, bool> onProgress, CancellationToken cancellationToken)
        {
            UserProfile.AssertAccessAndThrow(user, requiredRole, RoleAccessLevel.Read);
            return await GetBlobAsync(user, fileUrl, destFile, onProgress, cancellationToken);
        }

        public static async Task<Stream?> DownloadAsync(UserProfile user, string fileUrl, CancellationToken cancellationToken)
        {
            try
            {
                return await _client.GetStreamWithUserCredentialsAsync(fileUrl, user, cancellationToken);
            }
            catch (Exception e)
            {
                _log.Error($"Failed to download file {fileUrl}");
                _log.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Replaces the shared client for all callers of this static class until ResetHttpClient is
        /// called.
        /// </summary>
        internal static void OverrideHttpClient(HttpClient client)
        {
            _client = client;
        }

        internal static void ResetHttpClient()
        {
            OverrideHttpClient(HttpClientSingleton.GetInstance());
        }
        internal static async Task<bool> GetBlobAsync(IUserCredentials user, string fileUrl, string destFile, Action<string, int, bool> onProgress, CancellationToken cancellationToken)
        {
            // Data goes to a side file first so destFile only appears once the whole stream has
            // been written.
            string tempDestFile = $"{destFile}.download";

            Action<string, int, bool> safeOnProgress = WrapInTryCatch(onProgress);

            Stream? bundleStream;
            try
            {
                bundleStream = await _client.GetStreamWithUserCredentialsAsync(fileUrl, user, cancellationToken);
            }
            catch (Exception e)
            {
                _log.Error($"Failed to download file {fileUrl}");
                _log.Error(e);
                return false;
            }

            bool moved = false;
            try
            {
                int totalBytesRead = 0;
                // Create truncates any leftover .download file from an earlier attempt.
                await using (FileStream fileStream = File.Create(tempDestFile))
                {
                    var buffer = new byte[1024];
                    int bytesRead;
                    while ((bytesRead = await bundleStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);
                        totalBytesRead += bytesRead;

                        // Progress reports cumulative bytes written, not a percentage; it
                        // overflows int past about 2 GB.
                        safeOnProgress(destFile, totalBytesRead, false);
                    }
                }

                // Move replaces destFile if it already exists.
                File.Move(tempDestFile, destFile, true);
                moved = true;
                safeOnProgress(destFile, totalBytesRead, true);
            }
            catch (Exception e)
            {
                _log.Error($"Failed to save {destFile} to disc.");
                _log.Error(e);

                if (File.Exists(tempDestFile))
                {
                    File.Delete(tempDestFile);
                }
                // The cleanup deletes destFile only when this download produced it.
                if (moved && File.Exists(destFile))
                {
                    File.Delete(destFile);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Callback exceptions are logged and swallowed so a faulty progress handler cannot abort
        /// the download.
        /// </summary>
        private static Action<string, int, bool> WrapInTryCatch(Action<string, int, bool> onProgress) => (file, progress, done) =>
        {
            try
            {
                onProgress?.Invoke(file, progress, done);
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        };
    }
}
