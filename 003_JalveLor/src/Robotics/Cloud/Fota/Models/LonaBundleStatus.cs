/*
 * Lona bundle outcomes, numbered 0 for None through 4 for LonaBundleDidNotFinish.
 */
namespace JalveLor.Robotics.Cloud.Fota.Models;

public enum LonaBundleStatus
{
    None,
    LonaBundleSkipped,
    LonaBundleFailed,
    LonaSuccess,
    LonaBundleDidNotFinish
}
