/*
 * Firmware bundle outcomes; None is 0 and the default, FirmwareUpdateDidNotFinish is 4.
 */
namespace JalveLor.Robotics.Cloud.Fota.Models
{
    public enum FotaBundleStatus
    {
        None,
        FirmwareUpdateFailed,
        FirmwareUpdateSuccess,
        FirmwareUpdateNotNeeded,
        FirmwareUpdateDidNotFinish
    }
}
