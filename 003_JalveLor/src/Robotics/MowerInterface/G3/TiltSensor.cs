using JalveLor.Robotics.MowerInterface.Cache;

namespace JalveLor.Robotics.MowerInterface.G3;

/// <summary>
/// Tilt sensor read from the real-time sensor data, which carries roll and pitch in tenths of a
/// degree; the sensor has no yaw and no calibration messages.
/// </summary>
public class TiltSensor : ComponentBase, ITiltSensor
{
    private const string RealTimeDataMessage = "RealTimeData.GetSensorData()";
    private const string RollValue = "roll";
    private const string PitchValue = "pitch";

    public TiltSensor(SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, cacheEnabled, expiresAfter)
    {
    }

    [CacheInclude]
    protected short? RollDegrees10 { get; set; }

    [CacheInclude]
    protected short? PitchDegrees10 { get; set; }

    public async Task<float?> GetRoll(bool cached = true) =>
        ToDegrees(await GetPropertyValue<short?>(nameof(RollDegrees10), RealTimeDataMessage, RollValue, null, cached));

    public async Task<float?> GetPitch(bool cached = true) =>
        ToDegrees(await GetPropertyValue<short?>(nameof(PitchDegrees10), RealTimeDataMessage, PitchValue, null, cached));

    public Task<float?> GetYaw(bool cached = true)
    {
        // G3 doesn't report yaw.
        return Task.FromResult<float?>(null);
    }

    /// <summary>
    /// A roll of 60 degrees or more either way counts as upside down; an unread roll gives null.
    /// </summary>
    public async Task<bool?> GetIsUpsideDown(bool cached = true)
    {
        var roll = await GetRoll(cached);
        return roll != null ? Math.Abs(roll.Value) >= 60f : null;
    }

    public Task<bool> Calibrate()
    {
        // G3 doesn't have a message for calibrating the tilt sensor.
        return Task.FromResult(true);
    }

    public Task WaitForCalibration(uint timeoutMs = 5000, CancellationToken token = default)
    {
        // Nothing to wait for, as Calibrate starts nothing on G3.
        return Task.CompletedTask;
    }

    public override async Task RenewCache()
    {
        var data = await SendHelper.GetAll(RealTimeDataMessage);
        RollDegrees10 = data.TryGetValue(RollValue, out var roll) ? Convert.ToInt16(roll.Value) : null;
        PitchDegrees10 = data.TryGetValue(PitchValue, out var pitch) ? Convert.ToInt16(pitch.Value) : null;
    }

    private static float? ToDegrees(short? degrees10) => degrees10 / 10f;
}
