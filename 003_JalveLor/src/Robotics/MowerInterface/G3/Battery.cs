/*
 * Reads one battery's real-time data, using the A or B set of response keys chosen from the
 * battery type given at construction. It converts raw integer readings into volts and degrees.
 * Each getter goes through the base GetPropertyValue with the shared battery-data message, its own
 * response key and the caller's cached flag. RenewCache fetches every key of that message in one
 * GetAll call and fills the cache-marked properties. The battery type is the one value read
 * directly through SendHelper.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G3;

public class Battery : ComponentBase, IBattery
{
    /// <summary>
    /// Only BatteryA and BatteryB are accepted; any other value makes the constructor throw through
    /// GetBatteryTypeName before any key is built.
    /// </summary>
    private readonly BatteryType _batteryType;
    private readonly string? _currentValue;
    private readonly string? _voltageValue;
    private readonly string? _capacityValue;
    private readonly string? _energyLevelValue;
    private readonly string? _temperatureValue;
    private readonly string? _batteryTypeValue;

    private const string BatteryDataMessage = "RealTimeData.GetBatteryData()";
    private const string BatteryTypeMessage = "DeviceInformation.GetMowerSubDevices()";

    public Battery(SendHelper sendHelper, BatteryType batteryType, bool cacheEnabled = true, TimeSpan expiresAfter = default) : base(
        sendHelper,
        cacheEnabled,
        expiresAfter
    )
    {
        _batteryType = batteryType;
        // Keys use the lowercase letter, so BatteryA gives batavoltage, batacurrent, batacapacity,
        // bataenergylevel and batatemp. The type key uses the uppercase letter, giving
        // batteryAType.
        _voltageValue = "bat" + GetBatteryTypeName() + "voltage";
        _currentValue = "bat" + GetBatteryTypeName() + "current";
        _capacityValue = "bat" + GetBatteryTypeName() + "capacity";
        _energyLevelValue = "bat" + GetBatteryTypeName() + "energylevel";
        _temperatureValue = "bat" + GetBatteryTypeName() + "temp";
        _batteryTypeValue = "battery" + GetBatteryTypeName().ToUpper() + "Type";
    }

    /// <summary>
    /// RenewBatteryCache stores raw integers here. Scaling to units happens only in GetVoltage and
    /// GetTemperature.
    /// </summary>
    [CacheInclude] protected int? Voltage { get; set; }

    [CacheInclude] protected int? Current { get; set; }

    [CacheInclude] protected int? Capacity { get; set; }

    [CacheInclude] protected int? EnergyLevel { get; set; }

    [CacheInclude] protected int? Temperature { get; set; }

    public async Task<float?> GetVoltage(bool cached = true)
    {
        var value = (int?)await GetPropertyValue(nameof(Voltage), BatteryDataMessage, _voltageValue, null, cached);
        // The raw value is in thousandths, so 12345 becomes 12.345. Null stays null and 0 is
        // returned as 0.
        return value switch
        {
            null => null,
            0 => 0,
            _ => value.Value / 1000f
        };
    }

    public async Task<int?> GetCurrent(bool cached = true) => (int?)await GetPropertyValue(
        nameof(Current),
        BatteryDataMessage,
        _currentValue,
        null,
        cached
    );

    public async Task<int?> GetCapacity(bool cached = true) => (int?)await GetPropertyValue(
        nameof(Capacity),
        BatteryDataMessage,
        _capacityValue,
        null,
        cached
    );

    public async Task<int?> GetEnergyLevel(bool cached = true) => (int?)await GetPropertyValue(
        nameof(EnergyLevel), BatteryDataMessage, _energyLevelValue,
            null,
            cached
    );

    public async Task<float?> GetTemperature(bool cached = true)
    {
        var value = (int?)await GetPropertyValue(nameof(Temperature), BatteryDataMessage, _temperatureValue, null, cached);
        // The raw value is in tenths, so 253 becomes 25.3 and a negative raw value such as -15
        // becomes -1.5.
        return value switch
        {
            null => null,
            0 => 0,
            _ => value.Value / 10f
        };
    }

    /// <summary>
    /// Bypasses GetPropertyValue, so no cached flag applies. The value comes from the sub-devices
    /// message through SendHelper.GetNullableUInt8.
    /// </summary>
    public async Task<byte?> GetBatteryType() => await SendHelper.GetNullableUInt8(BatteryTypeMessage, _batteryTypeValue);

    /// <summary>
    /// Health is never reported here. The result is always null, consistent with GetHealthExists
    /// always returning false.
    /// </summary>
    public Task<byte?> GetHealth(bool cached = true)
        => Task.FromResult((byte?)null);

    public Task<bool> GetHealthExists(bool cached = true)
        => Task.FromResult(false);


    public override async Task RenewCache()
    {
        await RenewBatteryCache();
    }

    private async Task RenewBatteryCache()
    {
        // A single request returns all five keys. Each key found is converted with
        // Convert.ToInt32, and each missing key resets its property to null so an earlier reading
        // does not outlive a renewal.
        var responses = await SendHelper.GetAll(BatteryDataMessage);

        if (responses.TryGetValue(_currentValue, out var batteryCurrentResult))
            Current = Convert.ToInt32(batteryCurrentResult.Value);
        else
            Current = null;

        if (responses.TryGetValue(_capacityValue, out var batteryCapacityResult))
            Capacity = Convert.ToInt32(batteryCapacityResult.Value);
        else
            Capacity = null;

        if (responses.TryGetValue(_energyLevelValue, out var batteryEnergyLevelResult))
            EnergyLevel = Convert.ToInt32(batteryEnergyLevelResult.Value);
        else
            EnergyLevel = null;

        if (responses.TryGetValue(_voltageValue, out var batteryVoltageResult))
            Voltage = Convert.ToInt32(batteryVoltageResult.Value);
        else
            Voltage = null;

        if (responses.TryGetValue(_temperatureValue, out var batteryTemperatureResult))
            Temperature = Convert.ToInt32(batteryTemperatureResult.Value);
        else
            Temperature = null;
    }

    /// <summary>
    /// Maps the battery type to the letter used inside response keys. It throws
    /// ArgumentOutOfRangeException for any other enum value.
    /// </summary>
    private string GetBatteryTypeName()
    {
        return _batteryType switch
        {
            BatteryType.BatteryA => "a",
            BatteryType.BatteryB => "b",
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
