using System;
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface
{
    public interface IBatteryHistoryItem
    {
        /// <summary>
        /// The position of this entry in the battery history log.
        /// </summary>
        public byte Index { get; }
        /// <summary>
        /// Entries may be empty slots, so check this before reading the values.
        /// </summary>
        public Task<bool> CheckItemExists(bool cached = true);

        /// <summary>
        /// Represents the time that the measurement was taken.
        /// </summary>
        /// <returns>
        /// Historic time which does not represent the current date/time without adding the time delta if still logged.
        /// </returns>
        public Task<DateTime?> GetTimeStamp(bool cached = true);

        /// <summary>
        /// Capacity values for the two batteries, A and B, plus the charge cycle count; each is
        /// null when not available.
        /// </summary>
        public Task<ushort?> GetBatteryACapacity(bool cached = true);
        public Task<ushort?> GetBatteryBCapacity(bool cached = true);
        public Task<ushort?> GetChargeCycleCount(bool cached = true);
    }
}
