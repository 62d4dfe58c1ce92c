/*
 * Reads one entry of the mower's battery history, addressed by the index given at construction and
 * built into the request message. Each getter reads its key from that message through
 * GetPropertyValue. RenewCache fetches all four keys in one GetAll call and stores the timestamp
 * as a DateTime made from a UInt32 by the ToDateTime extension. It stores the capacities and
 * charge count as ushort values. CheckItemExists decides from the timestamp alone whether the slot
 * holds an entry.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.Extensions;

namespace JalveLor.Robotics.MowerInterface.G3;

public class BatteryHistoryItem : ComponentBase, IBatteryHistoryItem
{
    public byte Index { get; }

    private readonly string _batteryHistoryItemMessage;

    private const string TimeStampValue = "datetimemeasurement";
    private const string BatteryACapacityValue = "capacitybatterya";
    private const string BatteryBCapacityValue = "capacitybatteryb";
    private const string ChargeCycleCountValue = "chargingnumber";

    public BatteryHistoryItem(byte index, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(
        sendHelper,
        cacheEnabled,
        expiresAfter
    )
    {
        Index = index;
        // The index is embedded in the message text, so index 3 gives
        // OperatingData.Getonepostbatteryhistory(index:3), and each item needs its own instance.
        _batteryHistoryItemMessage = $"OperatingData.Getonepostbatteryhistory(index:{Index})";
    }

    [CacheInclude] protected DateTime? TimeStamp { get; set; }

    [CacheInclude] protected ushort? BatteryACapacity { get; set; }

    [CacheInclude] protected ushort? BatteryBCapacity { get; set; }

    [CacheInclude] protected ushort? ChargeCycleCount { get; set; }

    public async Task<bool> CheckItemExists(bool cached = true)
    {
        var rawTimeStamp = await GetTimeStamp(cached);
        if (rawTimeStamp == null)
            return false;

        // Both bounds are midnight UTC on their dates converted to local time, because ToLocalTime
        // treats the unspecified kind as UTC. A timestamp at or before the first bound, or exactly
        // equal to the second, counts as no entry, as does null.
        var dateTimeMin = new DateTime(1970, 1, 1, 0, 0, 0).ToLocalTime();
        var dateTimeMax = new DateTime(2000, 1, 1, 0, 0, 0).ToLocalTime();

        if (rawTimeStamp <= dateTimeMin || rawTimeStamp == dateTimeMax)
            return false;

        return true;
    }

    public async Task<DateTime?> GetTimeStamp(bool cached = true) => (DateTime?)await GetPropertyValue(
        nameof(TimeStamp), _batteryHistoryItemMessage, BatteryHistoryItem.TimeStampValue,
            null,
            cached, true
    );

    public async Task<ushort?>
        GetBatteryACapacity(bool cached = true) => (ushort?)await GetPropertyValue(
        nameof(BatteryACapacity), _batteryHistoryItemMessage, BatteryHistoryItem.BatteryACapacityValue, null,
            cached
    );

    public async Task<ushort?> GetBatteryBCapacity(bool cached = true) => (ushort?)await GetPropertyValue(
        nameof(BatteryBCapacity), _batteryHistoryItemMessage, BatteryHistoryItem.BatteryBCapacityValue,
            null, cached
    );

    public async Task<ushort?>
        GetChargeCycleCount(bool cached = true) => (ushort?)await GetPropertyValue(
        nameof(ChargeCycleCount), _batteryHistoryItemMessage, BatteryHistoryItem.ChargeCycleCountValue, null,
            cached
    );

    public override async Task RenewCache()
    {
        await RenewBatteryHistoryItemCache();
    }

    private async Task RenewBatteryHistoryItemCache()
    {
        // All keys come from one request, and each key that is missing resets its property to
        // null.
        var responses = await SendHelper.GetAll(_batteryHistoryItemMessage);


        if (responses.TryGetValue(BatteryHistoryItem.TimeStampValue, out var timeStampResponse))
        {
            // Only FormatException is caught, so an unparsable timestamp leaves TimeStamp null
            // without failing the renewal. Other conversion errors, such as an overflow on a
            // negative value, still propagate.
            try
            {
                TimeStamp = Convert.ToUInt32(timeStampResponse.Value).ToDateTime();
            }
            catch (FormatException)
            {
                TimeStamp = null;
            }
        }
        else
        {
            TimeStamp = null;
        }

        // Convert.ToUInt16 throws OverflowException for a value above 65535 or below 0, which
        // aborts the rest of the renewal.
        if (responses.TryGetValue(BatteryHistoryItem.BatteryACapacityValue, out var batteryACapacityResult))
            BatteryACapacity = Convert.ToUInt16(batteryACapacityResult.Value);
        else
            BatteryACapacity = null;

        if (responses.TryGetValue(BatteryHistoryItem.BatteryBCapacityValue, out var batteryBCapacityResult))
            BatteryBCapacity = Convert.ToUInt16(batteryBCapacityResult.Value);
        else
            BatteryBCapacity = null;

        if (responses.TryGetValue(BatteryHistoryItem.ChargeCycleCountValue, out var chargeCycleCountResult))
            ChargeCycleCount = Convert.ToUInt16(chargeCycleCountResult.Value);
        else
            ChargeCycleCount = null;
    }
}
