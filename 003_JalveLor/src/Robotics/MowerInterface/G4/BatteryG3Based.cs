using System;
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// A battery reported by a board of the third generation: all batteries come in one real-time
    /// data answer, keyed "bata..." for index 0 and "batb..." for index 1.
    /// </summary>
    public class BatteryG3Based : NoCacheComponentBase, IBattery
    {
        private const string BatteryDataMessage = "RealTimeData.GetBatteryData()";

        private readonly MowerNode _node;
        private readonly string _prefix;

        public BatteryG3Based(SendHelper sendHelper, MowerNode node, int index, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper)
        {
            _node = node;
            _prefix = "bat" + (char)('a' + index);
        }

        public async Task<float?> GetVoltage(bool cached = true) => await GetValue("voltage") / 1000f;

        public Task<int?> GetCurrent(bool cached = true) => GetValue("current");

        public Task<int?> GetCapacity(bool cached = true) => GetValue("capacity");

        public async Task<float?> GetTemperature(bool cached = true) => await GetValue("temp") / 10f;

        /// <summary>
        /// These boards report no battery health.
        /// </summary>
        public Task<byte?> GetHealth(bool cached = true) => Task.FromResult((byte?)null);

        public Task<bool> GetHealthExists(bool cached = true) => Task.FromResult(false);

        private Task<int?> GetValue(string name) => SendHelper.Get<int?>(BatteryDataMessage, _prefix + name, _node);
    }
}
