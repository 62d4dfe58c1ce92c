/*
 * Payload-free message announcing that an application update is available.
 */
namespace Robotics.ConsumerProgramming.Messages
{
    public class ApplicationUpdateAvailableMessage
    {
        public ApplicationUpdateAvailableMessage()
        {
        }
    }
}
