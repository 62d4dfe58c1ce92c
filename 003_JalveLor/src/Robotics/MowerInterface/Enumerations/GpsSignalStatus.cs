/*
 * Signal states 0–5; Unknown is default, GoodSignal is 5.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum GpsSignalStatus
    {
        Unknown,
        Unavailable,
        UndefinedError,
        NoSignal,
        WeakSignal,
        GoodSignal
    }
}
