using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface
{
    /// <summary>
    /// Battery readings. With cached true a stored value may be returned, and a null means the
    /// reading is unavailable.
    /// </summary>
    public interface IBattery
    {
        /// <summary>
        /// Millivolts
        /// </summary>
        public Task<float?> GetVoltage(bool cached = true);

        /// <summary>
        /// Milliamperes
        /// </summary>
        public Task<int?> GetCurrent(bool cached = true);

        /// <summary>
        /// Milliamperes
        /// </summary>
        public Task<int?> GetCapacity(bool cached = true);

        /// <summary>
        /// Degrees celcius
        /// </summary>
        public Task<float?> GetTemperature(bool cached = true);

        /// <summary>
        /// Percentage 0-100%
        /// </summary>
        public Task<byte?> GetHealth(bool cached = true);
        /// <summary>
        /// Whether the battery reports a health value at all; check it before relying on GetHealth.
        /// </summary>
        public Task<bool> GetHealthExists(bool cached = true);
    }
}
