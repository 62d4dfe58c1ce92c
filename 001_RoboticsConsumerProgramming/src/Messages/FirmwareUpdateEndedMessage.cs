/*
 * Payload-free message sent when a firmware update ends.
 */
namespace Robotics.ConsumerProgramming.Messages;

public class FirmwareUpdateEndedMessage
{
}
