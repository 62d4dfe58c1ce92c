/*
 * Supplies the platform plus local paths for firmware, Python libraries and downloads, and the
 * URLs of the installer and the update file.
 */
using Robotics.ConsumerProgramming.Enums;

namespace Robotics.ConsumerProgramming.Interfaces
{
    public interface ISettings
    {
        Platform GetPlatform();

        string GetFirmwareDirectoryPath();
        string GetPythonLibDirectoryPath();
        string GetDownloadDirectoryPath();
        string GetInstallerUrl();
        string GetUpdateFileUrl();
    }
}
