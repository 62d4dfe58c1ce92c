/*
 * Supplies Mac settings: the folder paths under the user's home folder and the update and
 * installer URLs, all fixed once in the constructor. The constructor also deletes and recreates
 * the firmware folder, so every new instance starts with an empty one. The getters only return
 * these stored values.
 */
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Helpers;
using Robotics.ConsumerProgramming.Interfaces;

namespace Robotics.ConsumerProgramming.Platforms.MacCatalyst;

public class SettingsMac : ISettings
{
    public Platform GetPlatform()
    {
        return Platform.Mac;
    } 
    
    /// <summary>
    /// Field initializers run before the constructor body, so this path is already set when the
    /// constructor combines it.
    /// </summary>
    private readonly string _basefilepath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
    private readonly string _firmwareDirectory;
    private readonly string _pythonLibDirectory;
    private readonly string _downloadDirectory;
    private readonly string _updateFileUrl;
    private readonly string _installerFileUrl;

    public SettingsMac()
    {
        _downloadDirectory = Path.Combine(_basefilepath, "Downloads");
        _firmwareDirectory = Path.Combine(_downloadDirectory, "Robotic Mower Upgrade", "Firmware");

        // The delete is recursive, so any files left from an earlier run are removed before the
        // folder is created again.
        if (Directory.Exists(_firmwareDirectory))
        {
            Directory.Delete(_firmwareDirectory, true);
        }
        Directory.CreateDirectory(_firmwareDirectory);
        // This depends on the current working directory at the moment the object is built.
        _pythonLibDirectory = Path.Combine(Directory.GetCurrentDirectory(), "Contents", "MonoBundle", "Lib");

        // The environment suffix goes into the folder name, e.g. a suffix of -dev gives an
        // updates-dev folder.
        _updateFileUrl = "https://updates-storage.example/updates" + EnvironmentHelper.GetEnvironmentSuffix() + "/updates.txt";
        // The suffix is used twice, e.g. -dev gives an installers-dev folder and a file named
        // RoboticMowerUpgrade-dev.pkg.
        _installerFileUrl = $"https://updates-storage.example/installers{EnvironmentHelper.GetEnvironmentSuffix()}/RoboticMowerUpgrade{EnvironmentHelper.GetEnvironmentSuffix()}.pkg";
    }

    public string GetFirmwareDirectoryPath()
    {
        return _firmwareDirectory; 
    }

    public string GetPythonLibDirectoryPath()
    {
        return _pythonLibDirectory;
    }

    public string GetDownloadDirectoryPath()
    {
        return _downloadDirectory; 
    }

    public string GetInstallerUrl()
    {
        return _installerFileUrl;
    }

    public string GetUpdateFileUrl()
    {
        return _updateFileUrl;
    }
}
