/*
 * Checks for and installs application updates on Windows by launching an updater executable from
 * the application's base directory. CheckForUpdate runs it with /justcheck, waits for it to exit
 * and maps the exit code to an availability flag; when an update is found, it also navigates to
 * the update page and broadcasts a message. InstallUpdate proceeds only when an earlier check set
 * that flag. It then starts the updater with /checknow and terminates the application.
 */
using System.Diagnostics;
using Robotics.ConsumerProgramming.Helpers;
using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Messages;
using CommunityToolkit.Mvvm.Messaging;
using JalveLor;

namespace Robotics.ConsumerProgramming.Managers.Windows;

public class WindowsUpdateManger : IApplicationUpdateManager
{
    private readonly NLog.ILogger _logger;
    private const string _updaterFileName = "updater.exe";

    private readonly NavigationService _navigationService;
    /// <summary>
    /// Written only by CheckForUpdate; InstallUpdate refuses to run until a check has set it true.
    /// </summary>
    private bool _isUpdateAvailable;

    public WindowsUpdateManger(NavigationService navigationService)
    {
        _navigationService = navigationService;
        _logger = NLog.LogManager.GetCurrentClassLogger();
    }

    public string GetApplicationVersion()
    {
        var appInfo = System.Reflection.Assembly.GetEntryAssembly().GetExtendedAssemblyInfo();
        
        return appInfo.Version;
    }
    public async Task<bool> CheckForUpdate()
    {
        // Debug builds never launch the updater and always report no update.
        if (EnvironmentHelper.IsDebug())
        {
            _logger.Info("Skipping update check in debug mode");
            return false;
        }

        try
        {
            var updaterFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _updaterFileName);

            if (!File.Exists(updaterFilePath))
            {
                _logger.Warn($"No file found at path: {updaterFilePath}");
                return false;
            }
            
            // Any exception while starting or waiting for the updater is caught below and reported
            // as no update.
            var process = Process.Start(updaterFilePath, "/justcheck");
            // EnableRaisingEvents has to be true for the Exited handler to be raised at all.
            process.EnableRaisingEvents = true;
            process.Exited += (sender, args) =>
            {
                // Exit code 0 means an update is available. Any code other than the two listed is
                // logged as a warning and treated as no update.
                switch (process.ExitCode)
                {
                    case -536870895: //No update available
                        _logger.Info("No RMU update available");
                        _isUpdateAvailable = false;
                        return;
                    case 0: //Update available
                        _logger.Info("RMU update available");
                        _isUpdateAvailable = true;
                        
                        // Only the update-available case navigates and broadcasts; the other cases
                        // just set the flag.
                        _navigationService.NavigateTo(NavigationUriHelper.WindowsUpdateAvailablePage);
                        WeakReferenceMessenger.Default.Send(new ApplicationUpdateAvailableMessage());
                        break;
                    default:
                        _isUpdateAvailable = false;
                        _logger.Info("No RMU update available");
                        _logger.Warn($"Updater.exe exited with value {process.ExitCode}");
                        break;
                }
            };

            await process.WaitForExitAsync();
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to check for updates");
            _isUpdateAvailable = false;
        }

        // Returns the flag as last set by the Exited handler or by the catch block.
        return _isUpdateAvailable;
    }
    public void InstallUpdate()
    {
        // Requires an earlier CheckForUpdate call that found an update.
        if (!_isUpdateAvailable)
        {
            _logger.Warn("No update available to install");
            return;
        }

        try
        {
            var updaterFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _updaterFileName);

            var process = Process.Start(updaterFilePath, "/checknow");
            process.EnableRaisingEvents = true;

            process.Exited += (sender, args) =>
            {
                if (process.ExitCode < 0)
                {
                    _logger.Warn($"Updater.exe failed to update. Exit code: {process.ExitCode}");
                }
            };
            
            // The application exits with code 0 right after the updater process is launched.
            Environment.Exit(0);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to execute Updater.exe");
        }
    }
}
