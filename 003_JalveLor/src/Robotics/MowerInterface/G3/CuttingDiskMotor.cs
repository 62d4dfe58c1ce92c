/*
 * Controls and reads the blade motor. Speed, current and average current all come from one
 * real-time data query, read singly through GetPropertyValue or refreshed together by RenewCache.
 * SetCuttingDiskSpeed and StartCuttingDisk only record a target speed in memory without contacting
 * the mower. EnableCuttingDisk sends that stored target, and StopCuttingDisk sends speed 0 and
 * clears the running flag, so a target must be set before enabling. The balance measurement and
 * warning sound members return fixed results without sending anything, and the ready state is
 * derived from the mower state delegate.
 */
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G3;

public class CuttingDiskMotor : ComponentBase, ICuttingDiskMotor, IComponentReady {
    private const string CuttingDiskDataMessage = "RealTimeData.GetBladeMotorData()";
    private const string CuttingDiskSpeedMessage = "HardwareControl.BladeMotorSpeed(bladeMotorSpeed:{0})";
    private const string CuttingDiskSpeedValue = "speed";
    private const string CuttingDiskCurrent = "current";
    private const string CuttingDiskAverageCurrent = "averagecurrent";

    private readonly Func<Task<MowerState>> _mowerStateFunc;
    /// <summary>
    /// Set by StartCuttingDisk and cleared only by StopCuttingDisk, so a second start without a
    /// stop in between returns false and leaves the target speed unchanged.
    /// </summary>
    private bool _cuttingDiskRunning;

    public CuttingDiskMotor(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, cacheEnabled, expiresAfter) {
        _mowerStateFunc = mowerStateFunc;
    }

    [CacheInclude]
    protected short? Current { get; set; }

    [CacheInclude]
    protected short? AverageCurrent { get; set; }

    [CacheInclude]
    protected int? Speed { get; set; }

    /// <summary>
    /// Not marked for caching, because it holds a requested value rather than a reading and waits
    /// here until EnableCuttingDisk sends it.
    /// </summary>
    private short? TargetSpeed { get; set; }

    public async Task<int?> GetMotorSpeed(bool cached = true) {
        return await GetPropertyValue<int?>(nameof(Speed), CuttingDiskDataMessage, CuttingDiskSpeedValue, null, cached);
    }

    public async Task<short?> GetMotorCurrent(bool cached = true) {
        return await GetPropertyValue<short?>(nameof(Current), CuttingDiskDataMessage, CuttingDiskCurrent, null, cached);
    }

    public Task<bool?> GetBladeBalancedMeasurementPending(bool cached = true) {
        return Task.FromResult<bool?>(false);
    }

    public Task<bool> StartMeasureBladeBalanced() {
        return Task.FromResult(true);
    }

    public Task<BladeMotorBalanced> GetBladeBalanced(bool cached = true) {
        return Task.FromResult(BladeMotorBalanced.NotAvailable);
    }

    public async Task<short?> GetMotorAverageCurrent(bool cached = true) {
        return await GetPropertyValue<short?>(nameof(AverageCurrent), CuttingDiskDataMessage, CuttingDiskAverageCurrent, null, cached);
    }

    public Task<bool> SetCuttingDiskSpeed(short speed) {
        TargetSpeed = speed;
        return Task.FromResult(true);
    }

    public Task<bool> StartCuttingDisk(short speed, CancellationToken cancellationToken) {
        if (_cuttingDiskRunning) {
            return Task.FromResult(false);
        }
        _cuttingDiskRunning = true;
        TargetSpeed = speed;
        return Task.FromResult(true);
    }

    public async Task<bool> StopCuttingDisk() {
        _cuttingDiskRunning = false;
        TargetSpeed = 0;
        // Both in-memory fields are reset before the command is sent, so they show the motor as
        // stopped even if the command fails.
        return (await SendHelper.ExecFunction(string.Format(CuttingDiskSpeedMessage, 0))).Failed == false;
    }

    public async Task<bool> EnableCuttingDisk() {
        return (await SendHelper.ExecFunction(string.Format(CuttingDiskSpeedMessage, TargetSpeed))).Failed == false;
    }

    /// <summary>
    /// Flags are combined, so a mower that is locked with its stop button pressed reports Available
    /// | Locked | StopButtonActive.
    /// </summary>
    public async Task<ReadyState> GetReadyState() {
        var mowerState = await _mowerStateFunc();
        var readyState = ReadyState.Available;
        if (mowerState.Locked) {
            readyState |= ReadyState.Locked;
        }
        if (mowerState.StopButtonActive) {
            readyState |= ReadyState.StopButtonActive;
        }
        return readyState;
    }

    public Task PlayWarningSound() {
        return Task.CompletedTask;
    }

    public override async Task RenewCache() {
        await RenewCuttingDiskCache();
    }

    public Task<List<CuttingDiskImbalance>> GetCuttingDiskImbalanceMeasurement(CancellationToken cancellationToken) {
        // Returns one entry for the center position, marked NotAvailable, and ignores the token.
        return Task.FromResult<List<CuttingDiskImbalance>>([new(CuttingDiskPosition.Center, BladeMotorBalanced.NotAvailable)]);
    }

    /// <summary>
    /// Every key missing from the reply sets its property to null, so a value from an earlier
    /// refresh never outlives a reply that lacks it.
    /// </summary>
    private async Task RenewCuttingDiskCache() {
        var result = await SendHelper.GetAll(CuttingDiskDataMessage);
        if (result.TryGetValue(CuttingDiskCurrent, out var currentAsRf)) {
            // Convert.ToInt16 throws rather than clamps if the reply holds a number outside the
            // short range.
            Current = Convert.ToInt16(currentAsRf.Value);
        } else {
            Current = null;
        }
        if (result.TryGetValue(CuttingDiskAverageCurrent, out var averageCurrentAsRf)) {
            AverageCurrent = Convert.ToInt16(averageCurrentAsRf.Value);
        } else {
            AverageCurrent = null;
        }
        if (result.TryGetValue(CuttingDiskSpeedValue, out var speedAsRf)) {
            Speed = Convert.ToInt32(speedAsRf.Value);
        } else {
            Speed = null;
        }
    }
}
