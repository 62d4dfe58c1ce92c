/*
 * Connection states valued 0–3; NotConnected is default, Unknown is last.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum FotaConnectionStatus
    {
        NotConnected,
        Connecting,
        Connected,
        Unknown
    }
}
