/*
 * Session summary outcomes for firmware and non-firmware bundles; None is 0, so default values
 * read as None, and NonFirmwareBundleDidNotFinish is 9.
 */
namespace JalveLor.Robotics.Cloud.Fota.Models;

public enum FotaSessionSummaryStatus
{
    None,
    FirmwareUpdateFailed,
    FirmwareUpdateSuccess,
    FirmwareUpdateNotNeeded,
    DidNotFinish,
    NonFirmwareBundle,
    NonFirmwareBundleSkipped,
    NonFirmwareBundleFailed,
    NonFirmwareBundleSuccess,
    NonFirmwareBundleDidNotFinish
}
