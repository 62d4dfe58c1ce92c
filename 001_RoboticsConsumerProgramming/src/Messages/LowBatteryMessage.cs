/*
 * Carries one battery percentage; BatteryWatchService sends it for each reading below 50.
 */
namespace Robotics.ConsumerProgramming.Messages
{
    public class LowBatteryMessage
    {
        public LowBatteryMessage(byte batteryLevel)
        {
            BatteryLevel = batteryLevel;
        }

        public byte BatteryLevel { get; private set; }
    }
}
