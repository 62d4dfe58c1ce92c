/*
 * Payload-free message marking the start of a firmware update; BatteryWatchService stops polling
 * when it arrives.
 */
namespace Robotics.ConsumerProgramming.Messages;

public class FirmwareUpdateStartedMessage
{
}
