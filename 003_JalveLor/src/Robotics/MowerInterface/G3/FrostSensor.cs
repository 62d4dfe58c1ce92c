/*
 * Reads the mower temperature from real-time sensor data, where it arrives in tenths of a degree,
 * and converts it to degrees Celsius. Whether the frost sensor is enabled is asked with a separate
 * query. Only the temperature is held in a cached property, refreshed by RenewCache.
 */
using JalveLor.Robotics.MowerInterface.Cache;

namespace JalveLor.Robotics.MowerInterface.G3;

public class FrostSensor : ComponentBase, IFrostSensor {
    private const string RealTimeDataMessage = "RealTimeData.GetSensorData()";
    private const string GetEnabledMessage = "FrostSensor.GetEnabled()";
    private const string MowerTempValue = "mowertemp";
    private const string EnabledValue = "enabled";

    public FrostSensor(SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, cacheEnabled, expiresAfter) {
    }

    /// <summary>
    /// Raw reading in tenths of a degree, for example 235 stands for 23.5 °C.
    /// </summary>
    [CacheInclude]
    protected short? TemperatureCelsiusTimes10 { get; set; }


    public async Task<float?> GetTemperature(bool cached = true) {
        var temperatureCelsiusTimes10 = await GetPropertyValue<short?>(nameof(TemperatureCelsiusTimes10), RealTimeDataMessage, MowerTempValue, null, cached);
        // Temperature value of zero means not available.
        if (temperatureCelsiusTimes10 == 0) {
            // Zero is returned as null, so callers do not mistake it for a real reading of 0 °C.
            return null;
        }
        // Division by 10 as float keeps the fraction, so -35 becomes -3.5 °C.
        return temperatureCelsiusTimes10 is null ? null : (float)temperatureCelsiusTimes10.Value / 10;
    }

    public async Task<bool?> GetIsEnabled() {
        // Goes through SendHelper directly instead of a cached property.
        return await SendHelper.GetNullableBoolean(GetEnabledMessage, EnabledValue, null, false);
    }

    public override async Task RenewCache() {
        await RenewTemperatureCache();
    }

    /// <summary>
    /// A reply without the temperature key clears the cached value to null.
    /// </summary>
    private async Task RenewTemperatureCache() {
        var result = await SendHelper.GetAll(RealTimeDataMessage);
        if (result.TryGetValue(MowerTempValue, out var temperatureAsRf)) {
            TemperatureCelsiusTimes10 = Convert.ToInt16(temperatureAsRf.Value);
        } else {
            TemperatureCelsiusTimes10 = null;
        }
    }
}
