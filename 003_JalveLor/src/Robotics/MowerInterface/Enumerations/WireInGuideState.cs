/*
 * Four states 0–3; TerminateFollow is 0, so it's the default.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum WireInGuideState
    {
        TerminateFollow,
        TemporarilyCloser,
        DriveOutside,
        Unknown
    }
}
