using JalveLor.Robotics.MowerInterface.Cache;

namespace JalveLor.Robotics.MowerInterface.G3;

/// <summary>
/// Stop button state from the real-time sensor data.
/// </summary>
public class StopButton : ComponentBase, IStopButton
{
    private const string RealTimeDataMessage = "RealTimeData.GetSensorData()";
    private const string StopButtonValue = "stopbutton";
    /// <summary>
    /// Reads made when isResilient is set before giving up on an unanswered request.
    /// </summary>
    private const int ResilientAttempts = 3;

    public StopButton(SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, cacheEnabled, expiresAfter)
    {
    }

    [CacheInclude]
    protected bool? StopButtonActive { get; set; }

    /// <summary>
    /// With isResilient an unanswered read is repeated, bypassing the cache, up to
    /// ResilientAttempts reads in all.
    /// </summary>
    public async Task<bool?> GetIsStopButtonActive(bool isResilient = false, bool cached = true)
    {
        var active = await GetPropertyValue<bool?>(nameof(StopButtonActive), RealTimeDataMessage, StopButtonValue, null, cached);
        for (var attempt = 1; isResilient && active == null && attempt < ResilientAttempts; attempt++)
            active = await GetPropertyValue<bool?>(nameof(StopButtonActive), RealTimeDataMessage, StopButtonValue, null, false);
        return active;
    }

    public Task<bool> CalibrateStopButton()
    {
        // G3 doesn't have a message for calibrating the stop button.
        return Task.FromResult(true);
    }

    public Task<bool?> IsStopButtonCalibrated()
    {
        // G3 doesn't have a message for determining calibration state.
        return Task.FromResult<bool?>(true);
    }

    public override async Task RenewCache()
    {
        var data = await SendHelper.GetAll(RealTimeDataMessage);
        StopButtonActive = data.TryGetValue(StopButtonValue, out var value) ? SendHelper.ConvertToNullableBool(value.Value) : null;
    }
}
