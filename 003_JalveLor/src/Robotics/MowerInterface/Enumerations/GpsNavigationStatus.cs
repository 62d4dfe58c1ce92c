/*
 * Navigation states valued 0–6; Unknown is 0 and UsingMap is 6.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum GpsNavigationStatus
    {
        Unknown,
        NotFound,
        UndefinedError,
        Disabled,
        NoSignal,
        MapInitializing,
        UsingMap
    }
}
