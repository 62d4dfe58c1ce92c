/*
 * Reads one entry of the battery history. The command text carrying the index is built once at
 * construction, and each getter sends it and picks one named value, so every read is a fresh
 * request. CheckItemExists builds on GetTimeStamp to tell filled entries from empty ones.
 */
using System;
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// One entry of the battery history, read by index.
    /// </summary>
    public class BatteryHistoryItem : NoCacheComponentBase, IBatteryHistoryItem
    {
        private const string HistoryItemMessage = "BatteryHistory.GetItem(index:{0})";
        private const string TimeStampValue = "time";
        private const string BatteryACapacityValue = "capacityBatteryA";
        private const string BatteryBCapacityValue = "capacityBatteryB";
        private const string ChargeCycleCountValue = "chargeCycleCount";

        private readonly string _message;

        public BatteryHistoryItem(byte index, SendHelper sendHelper) : base(sendHelper)
        {
            Index = index;
            // Because the text is formatted once here, index 3 gives the command
            // BatteryHistory.GetItem(index:3) for every later read.
            _message = string.Format(HistoryItemMessage, index);
        }

        public byte Index { get; }

        /// <summary>
        /// An entry exists when it carries a time stamp after 1970.
        /// </summary>
        public async Task<bool> CheckItemExists(bool cached = true)
        {
            var timeStamp = await GetTimeStamp(cached);
            // The comparison is strict, so a missing time stamp and one exactly at the Unix epoch
            // both mean there is no entry; any later time means the entry exists.
            return timeStamp != null && timeStamp > DateTime.UnixEpoch;
        }

        public async Task<DateTime?> GetTimeStamp(bool cached = true)
        {
            return await SendHelper.GetNullableDateTime(_message, TimeStampValue, null, true);
        }

        public async Task<ushort?> GetBatteryACapacity(bool cached = true)
        {
            return await SendHelper.Get<ushort?>(_message, BatteryACapacityValue);
        }

        public async Task<ushort?> GetBatteryBCapacity(bool cached = true)
        {
            return await SendHelper.Get<ushort?>(_message, BatteryBCapacityValue);
        }

        public async Task<ushort?> GetChargeCycleCount(bool cached = true)
        {
            return await SendHelper.Get<ushort?>(_message, ChargeCycleCountValue);
        }
    }
}
