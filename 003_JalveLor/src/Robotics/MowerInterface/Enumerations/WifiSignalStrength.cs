/*
 * Three strength levels ascending, from Low (0) to High (2).
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum WifiSignalStrength
    {
        Low,
        Medium,
        High
    }
}
