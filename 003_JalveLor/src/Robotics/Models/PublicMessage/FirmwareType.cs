/*
 * Firmware kinds; Unknown is 0, so unset values read as Unknown.
 */
namespace JalveLor.Robotics.Models.PublicMessage;

public enum FirmwareType
{
    Unknown,
    Boot,
    Sub,
    Application,
    Installer
}
