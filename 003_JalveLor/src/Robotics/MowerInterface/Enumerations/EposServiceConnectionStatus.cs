/*
 * Four connection stages valued 0–3; NotConnected is the default.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum EposServiceConnectionStatus
    {
        NotConnected,
        NoCommunicationChannel,
        Connecting,
        Connected
    }
}
