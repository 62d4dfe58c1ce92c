/*
 * Mower cycle bundle outcomes; None is 0 and MowerCycleBundleDidNotFinish is 3.
 */
namespace JalveLor.Robotics.Cloud.Fota.Models
{
    public enum MowerCycleBundleStatus
    {
        None,
        MowerCycleBundleFailed,
        MowerCycleSuccess,
        MowerCycleBundleDidNotFinish
    }
}
