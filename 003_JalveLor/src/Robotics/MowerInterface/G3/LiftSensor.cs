/*
 * Reports whether the mower is lifted at one lift sensor position. It reads a lift byte that all
 * positions share from the real-time sensor data and picks this sensor's bit out of it. Reads go
 * through the base class's GetPropertyValue, keyed on LiftSensorState, and RenewCache refreshes
 * that property with one GetAll request. The calibration queries return fixed answers, and
 * Calibrate sends nothing.
 */
using System.Collections;
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G3;

public class LiftSensor : ComponentBase, ILiftSensor
{
    public LiftSensor(SendHelper sendHelper, LiftSensorType liftSensorType, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, cacheEnabled, expiresAfter)
    {
        _liftSensorType = liftSensorType;
    }

    private const string RealTimeDataMessage = "RealTimeData.GetSensorData";
    private const string LiftValue = "lift";
    
    private readonly LiftSensorType _liftSensorType;

    [CacheInclude]
    protected byte? LiftSensorState { get; set; }

    public async Task<bool?> GetIsLifted(bool cached = true)
    {
        var result = await GetPropertyValue(nameof(LiftSensorState), RealTimeDataMessage, LiftValue, null, cached);
        if (result == null) return null;
        
        // BitArray numbers the bits least significant first. For example, a state of 4 (binary
        // 100) with an index of 2 reads as lifted, and an index outside 0 to 7 reads as not
        // lifted.
        var data = new BitArray([(byte)result]);
        var index = (int)_liftSensorType;
        if (index >= 0 && index < data.Length)
            return data[index];
        return false;
    }

    public Task<bool?> GetIsCalibrated(bool cached = true)
    {
        // G3 doesn't have a message for determining calibration state
        return Task.FromResult((bool?)true);
    }

    public Task<bool?> GetIsCalibrating(bool cached = true)
    {
        // G3 doesn't have a message for seeing if it's calibrating.
        return Task.FromResult((bool?)false);
    }

    public Task<bool> Calibrate(bool cached = true)
    {
        return Task.FromResult(true);
    }

    public override async Task RenewCache()
    {
        await RenewLiftCache();
    }

    private async Task RenewLiftCache()
    {
        var data = await SendHelper.GetAll(RealTimeDataMessage);
        // A missing key clears the state to null, so a stale byte never outlives a response that
        // lacks it.
        if (data.TryGetValue(LiftValue, out var value))
            LiftSensorState = Convert.ToByte(value.Value);
        else
            LiftSensorState = null;
    }
}
