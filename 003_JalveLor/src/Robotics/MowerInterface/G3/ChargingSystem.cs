/*
 * Reads battery and charging data from the mower through SendHelper, pairing each request message
 * with the key of the wanted value in the reply. The getters for voltage, current, state, charging
 * enabled and power connected pass a [CacheInclude] property name, message, key and cached flag to
 * the base GetPropertyValue. RenewCache fills four of those properties with direct uncached Get
 * calls. Resistance history is read in two steps: first the history length is requested, then each
 * post is fetched by index, in order, one request per item.
 */
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Extensions;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G3;

internal class ChargingSystem : ComponentBase, IChargingSystem
{
    public ChargingSystem(SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) :
        base(sendHelper, cacheEnabled, expiresAfter)
    {
    }


    #region Cached Properties

    [CacheInclude] protected int? Voltage { get; set; }
    [CacheInclude] protected int? Current { get; set; }
    [CacheInclude] protected ushort? State { get; set; }
    [CacheInclude] protected bool? ChargingEnabled { get; set; }

    [CacheInclude] protected bool? ChargingPowerConnected { get; set; }

    #endregion


    private const string GetHeatDetectorHistoryLengthMessage = "HeatDetector.GetHistoryLength()";
    private const string GetHistoryPostMessage = "HeatDetector.GetHistoryPost(index:{0})";

    /// <summary>
    /// Builds one item for each index from 0 up to the reported length minus one. A length of 5
    /// therefore sends 6 messages: the length query and then posts 0 to 4.
    /// </summary>
    public async Task<List<ChargingResistanceHistoryItem>> GetChargingResistanceHistoryItems()
    {
        var chargingResistanceHistoryItems = new List<ChargingResistanceHistoryItem>();

        var numberOfItems = await
            SendHelper.Get<int>(GetHeatDetectorHistoryLengthMessage, HistoryLengthValue);
        for (var i = 0; i < numberOfItems; i++)
        {
            var chargingResistanceHistoryPost =
                await SendHelper.GetAll(string.Format(GetHistoryPostMessage, i)).ConfigureAwait(false);

            var chargingResistanceHistoryItem = new ChargingResistanceHistoryItem();

            // The type patterns leave a field at its default when the reply value is not the
            // expected type. Resistance must be a ushort, and the timestamp must be a uint before
            // ToDateTime converts it.
            if (chargingResistanceHistoryPost[HistoryDataValue].TypedValue is ushort resistance)
                chargingResistanceHistoryItem.Resistance = resistance;

            if (chargingResistanceHistoryPost[HistoryTimestampValue].TypedValue is uint timestamp)
                chargingResistanceHistoryItem.Timestamp = timestamp.ToDateTime();

            chargingResistanceHistoryItems.Add(chargingResistanceHistoryItem);
        }

        return chargingResistanceHistoryItems;
    }

    private const string BatteryCurrentMessage = "HeatDetector.GetBatteryCurrent()";

    /// <summary>
    /// Availability depends only on whether a battery current comes back. A null reply means
    /// unavailable, while a reading of 0 still counts as available.
    /// </summary>
    public async Task<bool> GetIsAvailable()
    {
        var current = await SendHelper.Get<int?>(BatteryCurrentMessage, BatteryCurrentValue).ConfigureAwait(false);
        return current.HasValue;
    }

    private const string ChargerCurrentTestMessage = "HeatDetector.RunChargerCurrentTest()";

    /// <summary>
    /// Uses the history length query and returns true whenever any length comes back, including 0.
    /// </summary>
    public async Task<bool> GetResistanceTestAvailable()
    {
        var available = await SendHelper.Get<int?>(GetHeatDetectorHistoryLengthMessage, HistoryLengthValue)
            .ConfigureAwait(false);
        return available.HasValue;
    }

    private const string HistoryLengthValue = "historyLength";

    private const string HistoryDataValue = "data";
    private const string HistoryTimestampValue = "timestamp";

    private const string HeatDetectorStateMessage = "HeatDetector.GetState()";

    /// <summary>
    /// The raw reading is in thousandths, so 12450 becomes 12.45f. A null reading passes through as
    /// null, and 0 is returned without dividing.
    /// </summary>
    public async Task<float?> GetBatteryVoltage(bool cached = true)
    {
        var voltage = (int?)await GetPropertyValue(nameof(Voltage), GetVoltageMessage, VoltageValue, null, cached)
            .ConfigureAwait(false);
        if (voltage == null)
            return null;
        if (voltage == 0) return 0;
        return voltage.Value / 1000f;
    }

    private const string BatteryCurrentValue = "batteryCurrent";

    public async Task<int?> GetBatteryCurrent(bool cached = true)
    {
        return (int?)await GetPropertyValue(nameof(Current), BatteryCurrentMessage, BatteryCurrentValue, null, cached)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// A missing state maps to HeatDetectorState.Unknown. Any other number is cast straight to the
    /// enum, so values with no named member pass through as unnamed enum values.
    /// </summary>
    public async Task<HeatDetectorState> GetState(bool cached = true)
    {
        var state = (ushort?)await GetPropertyValue(nameof(State), HeatDetectorStateMessage, HeatDetectorStateValue, null, cached)
            .ConfigureAwait(false);
        if (state == null) return HeatDetectorState.Unknown;
        return (HeatDetectorState)state.Value;
    }

    public async Task<bool?> GetEnabled(bool cached = true)
    {
        return (bool?)await GetPropertyValue(nameof(ChargingEnabled), ChargingEnabledMessage, ChargingEnabledValue, null, cached)
            .ConfigureAwait(false);
    }

    public async Task<bool?> GetPowerConnected(bool cached = true)
    {
        return (bool?)await GetPropertyValue(nameof(ChargingPowerConnected), ChargingPowerConnectedMessage, ChargingPowerConnectedValue, null, cached)
                .ConfigureAwait(false);
    }


    /// <summary>
    /// The result only reflects whether the reply was marked failed. No measurement from the test
    /// is read.
    /// </summary>
    public async Task<bool> RunChargerCurrentTest()
    {
        var resp = await SendHelper.ExecFunction(ChargerCurrentTestMessage).ConfigureAwait(false);
        return !resp.Failed;
    }

    /// <summary>
    /// Refreshes Current, State, ChargingEnabled and ChargingPowerConnected one after another.
    /// Voltage is left as it is.
    /// </summary>
    public override async Task RenewCache()
    {
        Current = await SendHelper.Get<int?>(BatteryCurrentMessage, BatteryCurrentValue).ConfigureAwait(false);
        State = await SendHelper.Get<ushort?>(HeatDetectorStateMessage, HeatDetectorStateValue)
            .ConfigureAwait(false);
        ChargingEnabled =
            await SendHelper.Get<bool?>(ChargingEnabledMessage, ChargingEnabledValue).ConfigureAwait(false);
        ChargingPowerConnected = 
            await SendHelper.Get<bool?>(ChargingPowerConnectedMessage, ChargingPowerConnectedValue).ConfigureAwait(false);
    }

    private const string ChargingEnabledMessage = "Charger.IsChargingEnabled()";
    /// <summary>
    /// ChargingPowerConnected is taken from the "incharginstation" key of this real-time loop
    /// sensor reply.
    /// </summary>
    private const string ChargingPowerConnectedMessage = "RealTimeData.GetFrontCenterLoopSensorData()";
    private const string GetVoltageMessage = "HeatDetector.GetBatteryVoltage()";

    private const string HeatDetectorStateValue = "state";
    private const string ChargingEnabledValue = "isChargingEnabled";
    private const string ChargingPowerConnectedValue = "incharginstation";
    private const string VoltageValue = "batteryVoltage";
}
