/*
 * Fix kinds valued 0–5 in declared order; NoFix is the default.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum GpsFixStatus
    {
        NoFix,
        DeadReckoning,
        TwoDFix,
        ThreeDFix,
        GpsDeadReckoning,
        TimeOnly
    }
}
