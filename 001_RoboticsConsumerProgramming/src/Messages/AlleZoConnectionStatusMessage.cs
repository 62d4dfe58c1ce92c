/*
 * Messenger payload carrying a device connection status to subscribers.
 */
using JalveLor.AlleZo;

namespace Robotics.ConsumerProgramming.Messages
{
    public class AlleZoConnectionStatusMessage
    {
        public AlleZoConnectionStatusMessage(AlleZoConnectionStatus status) => Status = status;

        public AlleZoConnectionStatus Status { get; }
    }
}
