/*
 * Payload-free message signalling that the device may now be disconnected.
 */
namespace Robotics.ConsumerProgramming.Messages
{
    public class ReadyToDisconnectDeviceMessage
    {
        public ReadyToDisconnectDeviceMessage()
        {
        }
    }
}
