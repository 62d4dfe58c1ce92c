/*
 * Sound choices 0–4 in declared order; Off is the default.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum SoundType
    {
        Off,
        OnForOneMinute,
        Click,
        LongBeep,
        DoubleBeep
    }
}
