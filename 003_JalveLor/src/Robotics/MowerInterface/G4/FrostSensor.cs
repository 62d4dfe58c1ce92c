using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// Reads the mower temperature and whether the frost sensor is enabled.
    /// </summary>
    public class FrostSensor : NoCacheComponentBase,IFrostSensor
    {
        private const string GetTempMessage = "Temperature.GetTemperature()";
        private const string GetEnabledMessage = "FrostSensor.GetEnabled()";

        private const string MowerTempValue = "temperature";
        private const string EnabledValue = "enabled";
        private readonly IMowerNode _mainNode;

        public FrostSensor(SendHelper sendHelper, IMowerNode mainNode) : base(sendHelper)
        {
            _mainNode = mainNode;
        }

        /// <summary>
        /// The device reports tenths of a degree as a short, so 215 becomes 21.5. A missing reply
        /// stays null through the division.
        /// </summary>
        public async Task<float?> GetTemperature(bool cached = true)
        {
            var res = await SendHelper.Get<short?>(GetTempMessage, MowerTempValue, mowerNode: _mainNode)
                                      .ConfigureAwait(false);

            // The zero reading is returned as null, so callers do not mistake it for a real
            // reading of 0 °C.
            if (res == 0)
            {
                // If the mower is turned off, temperature=0 is reported
                return null;
            }

            return res / 10.0f;
        }

        public async Task<bool?> GetIsEnabled()
        {
            return await SendHelper.GetNullableBoolean(GetEnabledMessage, EnabledValue);
        }
    }
}
