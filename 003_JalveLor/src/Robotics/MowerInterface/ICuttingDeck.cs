/*
 * Reads and writes a cutting deck's serial number and model, and reads, enables and checks
 * availability of fairway cutting.
 */
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface
{
    public interface ICuttingDeck
    {
        /// <summary>
        /// The serial number is a uint, holding 0 to 4,294,967,295, or null.
        /// </summary>
        public Task<uint?> GetSerialNumber(bool cached = true);

        public Task<bool> SetSerialNumber(uint serialNumber);

        /// <summary>
        /// The model is set as a pair of integer device type and variant ids.
        /// </summary>
        public Task<bool> SetModel(int deviceType, int deviceVariant);

        public Task<bool> GetFairwayCuttingExists();

        public Task<bool> GetFairwayCuttingEnabled();

        public Task<bool> SetFairwayCuttingEnabled(bool enabled);

        public Task<bool> GetFairwayCuttingAvailable();
    }
}
