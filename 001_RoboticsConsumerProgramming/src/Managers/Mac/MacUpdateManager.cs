/*
 * Checks a remote text file for a newer application version and, if one is found, downloads the
 * installer and opens the download folder. CheckForUpdate must run first, because it sets
 * _isUpdateAvailable, which DownloadUpdateFileAsync reads before doing anything. When a newer
 * version is found, it also navigates to the update page and broadcasts
 * ApplicationUpdateAvailableMessage. Both URLs and the download folder come from settings and are
 * required when the object is built.
 */
using NLog;
using CommunityToolkit.Mvvm.Messaging;
using Robotics.ConsumerProgramming.Helpers;
using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Messages;
using System.Diagnostics;
using System.Reflection;
using JalveLor;

namespace Robotics.ConsumerProgramming.Managers.Mac
{
    /// <summary>
    /// Update check will compare version of the application with version in the remote update file.
    /// </summary>
    public class MacUpdateManager : IApplicationUpdateManager
    {
        private readonly NLog.ILogger _logger;
        private readonly string _updateFileUrl;
        private readonly string _installerUrl;
        private readonly string _downloadDirectory;
        private readonly NavigationService _navigationService;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Set only by CheckForUpdate. Once true, only an empty or unparsable backend version sets
        /// it back to false. A failed request or a version that is not newer leaves it unchanged.
        /// </summary>
        private bool _isUpdateAvailable;

        public MacUpdateManager(NavigationService navigationService, ISettings settings, HttpClient httpClient)
        {
            _navigationService = navigationService;
            _httpClient = httpClient;
            _logger = LogManager.GetCurrentClassLogger();

            // A null setting throws ArgumentNullException here, so the object is never created
            // without all three values, and later methods use them without null checks.
            _updateFileUrl = settings.GetUpdateFileUrl()
                ?? throw new ArgumentNullException(nameof(settings.GetUpdateFileUrl), "Update file URL can not be null when running on Mac");
            _installerUrl = settings.GetInstallerUrl()
                ?? throw new ArgumentNullException(nameof(settings.GetInstallerUrl), "Installer URL can not be null when running on Mac");
            _downloadDirectory = settings.GetDownloadDirectoryPath()
                ?? throw new ArgumentNullException(nameof(settings.GetDownloadDirectoryPath), "Download directory can not be null when running on Mac");
        }

        public string GetApplicationVersion()
        {
            // CheckForUpdate passes this string to Version.Parse, so it must have two to four
            // numeric parts.
            return Assembly.GetEntryAssembly().GetExtendedAssemblyInfo().Version;
        }

        public async Task<bool> CheckForUpdate()
        {
            // Skip update in debug mode
            if (EnvironmentHelper.IsDebug())
            {
                // Returning here leaves _isUpdateAvailable false, so DownloadUpdateFileAsync also
                // returns false in debug builds.
                _logger.Info("Skipping update check in debug mode");
                return false;
            }

            // Fetch update file
            using var response = await _httpClient.GetAsync(_updateFileUrl);
            if (!response.IsSuccessStatusCode)
            {
                _logger.Error($"Failed to get content from update file {_updateFileUrl}, status code {response.StatusCode}, reason {response.ReasonPhrase}");
                return false;
            }

            // For example, a line "Version = 2.4.1" yields "2.4.1".
            string backendVersionString = ExtractVersion(await response.Content.ReadAsStringAsync());
            _logger.Info("MacUpdateManager Backend version string: " + backendVersionString);

            if (string.IsNullOrEmpty(backendVersionString))
            {
                _logger.Error("Version number does not exist in backend file: " + _updateFileUrl);
                _isUpdateAvailable = false;
                return false;
            }

            // A string such as "2.4" or "2.4.1" parses. A suffix such as "2.4.1-beta" fails and
            // ends the check.
            if (!Version.TryParse(backendVersionString, out var backendVersion))
            {
                _logger.Error("Backend version string is not a valid version: " + backendVersionString);
                _isUpdateAvailable = false;
                return false;
            }

            // Compare version of the application with version on the server
            var appVersion = Version.Parse(GetApplicationVersion());
            _logger.Info($"{nameof(MacUpdateManager)} Current application version: {appVersion}");

            // Show update page
            if (backendVersion > appVersion)
            {
                // Reached only when the backend version is strictly greater. Parts compare as
                // numbers, so 1.10 is newer than 1.9, and a two-part 1.2 counts as lower than
                // 1.2.0.
                _logger.Info($"Update is available in backend with version {backendVersion}");
                _isUpdateAvailable = true;
                _navigationService.NavigateTo(NavigationUriHelper.MacUpdateAvailablePage);
                WeakReferenceMessenger.Default.Send(new ApplicationUpdateAvailableMessage());
            }
            else
            {
                _logger.Info("No need to update application");
            }

            return _isUpdateAvailable;
        }

        public async Task<bool> DownloadUpdateFileAsync()
        {
            // This flag is only true after CheckForUpdate has found a newer version.
            if (!_isUpdateAvailable)
            {
                _logger.Info("No need to download new version of application");
                return false;
            }

            // Fetch installer file from remote store
            using var response = await _httpClient.GetAsync(_installerUrl);
            if (!response.IsSuccessStatusCode)
            {
                _logger.Error($"Failed to get installer file from url: {_installerUrl}, status code {response.StatusCode}, reason {response.ReasonPhrase}");
                return false;
            }

            // Save installer file to download directory
            var packagePath = Path.Combine(_downloadDirectory, Path.GetFileName(_installerUrl));
            // The file name is the last segment of the installer URL, so a URL ending in
            // "/app.pkg" is saved as app.pkg in the download folder. An existing file with that
            // name is overwritten.
            await File.WriteAllBytesAsync(Path.Combine(packagePath), await response.Content.ReadAsByteArrayAsync());
            if (!File.Exists(packagePath))
            {
                _logger.Error("Failed to save installer file to path: " + packagePath);
                return false;
            }

            OpenDownloadsDirectory();

            return true;
        }

        /// <summary>
        /// Returns the text after the first '=' on the first line whose lower-cased form starts
        /// with exactly "version =". Lines such as "version=1.0" or ones with leading spaces do not
        /// match, and null is returned when no line matches.
        /// </summary>
        private string? ExtractVersion(string content)
        {
            using var reader = new StringReader(content);
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.ToLower().StartsWith("version ="))
                {
                    return line.Split('=')[1].Trim();
                }
            }

            return null;
        }

        /// <summary>
        /// Runs the macOS open command on the download folder. Any exception is caught and written
        /// to the console, so DownloadUpdateFileAsync still returns true after a successful save.
        /// </summary>
        private void OpenDownloadsDirectory()
        {
            try
            {
                // Open downloads directory
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "open",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                // ArgumentList passes the path as a single argument, so a folder path containing
                // spaces needs no quoting.
                startInfo.ArgumentList.Add(_downloadDirectory);

                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();

                    string output = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();

                    Console.WriteLine("Output: " + output);
                    Console.WriteLine("Error: " + error);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to open Downloads directory: " + ex.Message);
            }
        }

    }
}
