/*
 * Reads one battery's values by sending Battery commands to a single node that is held from
 * construction, with nothing cached in between. Each getter sends its own request through
 * SendHelper.Get and picks one named value from the answer; only voltage is converted. Subclasses
 * choose the node, as BatteryP16 does with its BMS node.
 */
using System;
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// A battery read through the Battery family of the given node; voltage comes in millivolts and
    /// current in milliamperes.
    /// </summary>
    public class Battery : NoCacheComponentBase, IBattery
    {
        private const string VoltageMessage = "Battery.GetVoltage()";
        private const string CurrentMessage = "Battery.GetCurrent()";
        private const string CapacityMessage = "Battery.GetCapacity()";
        private const string TemperatureMessage = "Battery.GetTemperature()";
        private const string HealthMessage = "Battery.GetLife()";
        private const string VoltageValue = "voltage";
        private const string CurrentValue = "current";
        private const string CapacityValue = "capacity";
        private const string TemperatureValue = "temperature";
        private const string HealthValue = "life";

        /// <summary>
        /// Every command of this class is addressed to this node, so the node decides which board
        /// answers.
        /// </summary>
        private readonly MowerNode _batteryNode;

        public Battery(SendHelper sendHelper, MowerNode batteryNode, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper)
        {
            _batteryNode = batteryNode;
        }

        public async Task<float?> GetVoltage(bool cached = true)
        {
            // A null answer stays null through the division, because arithmetic on int? yields
            // null; 12500 millivolts gives 12.5 volts.
            var milliVolts = await SendHelper.Get<int?>(VoltageMessage, VoltageValue, _batteryNode);
            return milliVolts / 1000f;
        }

        public async Task<int?> GetCurrent(bool cached = true)
        {
            return await SendHelper.Get<int?>(CurrentMessage, CurrentValue, _batteryNode);
        }

        public async Task<int?> GetCapacity(bool cached = true)
        {
            return await SendHelper.Get<int?>(CapacityMessage, CapacityValue, _batteryNode);
        }

        public async Task<float?> GetTemperature(bool cached = true)
        {
            return await SendHelper.Get<float?>(TemperatureMessage, TemperatureValue, _batteryNode);
        }

        public async Task<byte?> GetHealth(bool cached = true)
        {
            return await SendHelper.Get<byte?>(HealthMessage, HealthValue, _batteryNode);
        }

        /// <summary>
        /// Whether health exists is decided by SendHelper.CanExecuteCommand for the life command on
        /// the battery node, and the result is returned as an already completed task.
        /// </summary>
        public Task<bool> GetHealthExists(bool cached = true)
        {
            return Task.FromResult(SendHelper.CanExecuteCommand(HealthMessage, _batteryNode));
        }
    }
}
