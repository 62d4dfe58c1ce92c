using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G3;

/// <summary>
/// Component for the wheel motors: reads cached speed, current and power for both wheels, drives
/// them through a background ramp loop, and reports readiness from the mower state.
/// </summary>
public class WheelMotor : ComponentBase, IWheelMotor, IComponentReady
{
    #region Constants
    /// <summary>
    /// Sent as the power for both wheels to cut power when stopping; it lies far outside the
    /// -100..100 range used for normal power values.
    /// </summary>
    private const ushort WheelMotorCutPower = 30000;
    private const ushort WheelMotorPulseDelay = 300;
    /// <summary>
    /// Passed as the timeout to the stop command in InitializeWheelMotors.
    /// </summary>
    private const int MowerCommandsStopTimeoutMs = 3000;
    #endregion

    #region Messages
    private const string WheelMotorDataMessage = "RealTimeData.GetWheelMotorData()";
    private const string WheelMotorPowerMessage = "HardwareControl.WheelMotorsPower(leftWheelMotorPower:{0}, rightWheelMotorPower:{1})";
    private const string MowerCommandsStopMessage = "MowerCommands.Stop()";
    private const string WheelMotorTypeMessage = "DeviceInformation.GetMowerSubDevices()";
    #endregion

    #region ValueResponses
    private const string WheelMotorSpeedLeftValue = "speedleft";
    private const string WheelMotorSpeedRightValue = "speedright";
    private const string WheelMotorCurrentLeftValue = "currentleft";
    private const string WheelMotorCurrentRightValue = "currentright";
    private const string WheelMotorPowerLeftValue = "powerleft";
    private const string WheelMotorPowerRightValue = "powerright";
    // Mower sub devices
    private const string WheelMotorTypeValue = "wheelMotorType";
    #endregion

    #region Fields

    /// <summary>
    /// Called on every GetReadyState, so readiness always reflects fresh mower state rather than
    /// the cache.
    /// </summary>
    private readonly Func<Task<MowerState>> _mowerStateFunc;
    private readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Guards against a second ramp loop; the loop runs only while this is true and StopWheelMotors
    /// clears it.
    /// </summary>
    private bool _wheelMotorRunning;

    public WheelMotor(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, cacheEnabled, expiresAfter)
    {
        _mowerStateFunc = mowerStateFunc;
    }

    #endregion

    #region Cached values
    [CacheInclude]
    protected short? SpeedLeft { get; set; }

    [CacheInclude]
    protected short? SpeedRight { get; set; }

    [CacheInclude]
    protected short? CurrentLeft { get; set; }

    [CacheInclude]
    protected short? CurrentRight { get; set; }

    [CacheInclude]
    protected short? PowerLeft { get; set; }

    [CacheInclude]
    protected short? PowerRight { get; set; }

    /// <summary>
    /// Read by the ramp loop on every pass, so changing it while the motors run retargets the ramp
    /// without restarting it.
    /// </summary>
    private short TargetPower { get; set; }
    #endregion

    #region MowerHardware Methods
    /// <summary>
    /// Applies to: Epic 3.0 and later.
    /// When a wheel spins backwards (due to hitting a bump), we seem to sometimes get a massive positive number like 32',768'
    /// Other cases we get 0'xffdc or -36
    /// - I'm under the impression that the for the speed we only get negative numbers for the current
    /// - I was not able to find the official computations from the hardware device
    /// </summary>
    /// <param name="cached"></param>
    /// <returns></returns>
    public async Task<short?> GetWheelMotorSpeedLeft(bool cached = true) =>
        (short?)await GetPropertyValue(nameof(SpeedLeft), WheelMotorDataMessage, WheelMotorSpeedLeftValue, cached: cached);

    /// <summary>
    /// Applies to: Epic 3.0 and later.
    /// When a wheel spins backwards (due to hitting a bump), we seem to sometimes get a massive positive number like 32'768'
    /// Other cases we get 0'xffdc or -36.
    /// - I'm under the impression that the for the speed we only get negative numbers for the current
    /// - I was not able to find the official computations from the hardware device
    /// </summary>
    /// <returns></returns>
    public async Task<short?> GetWheelMotorSpeedRight(bool cached = true) =>
        (short?)await GetPropertyValue(nameof(SpeedRight), WheelMotorDataMessage, WheelMotorSpeedRightValue, cached: cached);

    public async Task<short?> GetWheelMotorCurrentLeft(bool cached = true) =>
        (short?)await GetPropertyValue(nameof(CurrentLeft), WheelMotorDataMessage, WheelMotorCurrentLeftValue, cached: cached);

    public async Task<short?> GetWheelMotorCurrentRight(bool cached = true) =>
        (short?)await GetPropertyValue(nameof(CurrentRight), WheelMotorDataMessage, WheelMotorCurrentRightValue, cached: cached);

    public async Task<sbyte?> GetWheelMotorPowerLeft(bool cached = true)
    {
        var power = (short?)await GetPropertyValue(nameof(PowerLeft), WheelMotorDataMessage, WheelMotorPowerLeftValue, cached: cached);
        if (power == null)
            return null;
        // Values outside -100..100 are reported as 0 rather than null, so a caller cannot tell an
        // out-of-range reading from a stopped wheel.
        if (power > 100 || power < -100)
            return 0;
        return (sbyte?)power.Value;
    }

    public async Task<sbyte?> GetWheelMotorPowerRight(bool cached = true)
    {
        var power = (short?)await GetPropertyValue(nameof(PowerRight), WheelMotorDataMessage, WheelMotorPowerRightValue, cached: cached);
        if (power == null)
            return null;
        if (power > 100 || power < -100)
            return 0;
        return (sbyte?)power.Value;
    }
    /// <summary>
    /// Returns false when the command fails; the caller gets no other detail.
    /// </summary>
    public async Task<bool> SetWheelMotorType(byte wheelMotorType)
    {
        var result = await SendHelper.ExecFunction($"DeviceInformation.SetWheelMotorType(wheelMotorType:{wheelMotorType})");
        return !result.Failed;
    }
    /// <summary>
    /// Note: While G3 allows to set power separately for each wheel, it crashes mower frequently when different power is set on the wheels
    /// </summary>
    /// <param name="power"></param>
    /// <returns></returns>
    public Task<bool> SetWheelMotorsPower(sbyte power)
    {
        // Only stores the target; the running ramp loop picks it up, and nothing is sent if the
        // motors are not started.
        TargetPower = power;
        return Task.FromResult(true);
    }

    /// <summary>
    /// The slower wheel gets half the power with integer division, e.g. power 35 gives 35 and 17;
    /// only the sign of angle matters, not its size.
    /// </summary>
    public async Task RunWheelMotor(sbyte power, float angle)
    {
        if (angle > 0)
        {
            // left until angle i.e. right motor faster
            await SendHelper.ExecFunction(string.Format(WheelMotorPowerMessage, power, power / 2));
        }
        else if (angle < 0)
        {
            // right until angle i.e. left motor faster
            await SendHelper.ExecFunction(string.Format(WheelMotorPowerMessage, power / 2, power));
        }
        else
        {
            await SendHelper.ExecFunction(string.Format(WheelMotorPowerMessage, power, power));
        }
    }

    /// <summary>
    /// In iDigiCore we used to start wheel motors with this command: RealTimeData.ControlRealTimeModeWithPower(digitalMode:1, digitalSpeed:0, isAutoMode:1, leftPower:34, rightPower:34, cuttingDiskPower:0)
    /// </summary>
    /// <param name="power"></param>
    /// <returns></returns>
    public Task<bool> StartWheelMotors(sbyte power, CancellationToken cancellationToken)
    {
        // Returns false without touching TargetPower when a loop is already running; use
        // SetWheelMotorsPower to change power then.
        if (_wheelMotorRunning)
            return Task.FromResult(false);

        _wheelMotorRunning = true;
        TargetPower = power;
        // The ramp always starts from zero, whatever power the wheels had before.
        var currentPower = 0;
        // Use a loop to start the wheel motor to increment the power gradually. This prevents motor damage
        // The loop ends when stop is called
        _ = Task.Run(async () =>
        {
            try
            {
                // Each pass moves power 20 toward the target, or lands on it when within 20, e.g.
                // target 50 sends 20, 40, 50, then repeats 50 every pulse.
                while (!cancellationToken.IsCancellationRequested && _wheelMotorRunning)
                {
                    // Increment or decrement current power by 20 (when close to target) until the target is reached
                    if (currentPower < TargetPower && currentPower < TargetPower - 20)
                        currentPower += 20;
                    else if (currentPower > TargetPower && currentPower > TargetPower + 20)
                        currentPower -= 20;
                    else
                        currentPower = TargetPower;

                    await SendHelper.ExecFunction(string.Format(WheelMotorPowerMessage, currentPower, currentPower));

                    // Cutting motor doesn't stop when No response is received, so here we cut the power in an attempt to stop the cut
                    if (currentPower == 0)
                        await SendHelper.ExecFunction(string.Format(WheelMotorPowerMessage, WheelMotorCutPower, WheelMotorCutPower));

                    // Cancelling the token ends the delay with TaskCanceledException, which the
                    // empty catch absorbs, but _wheelMotorRunning stays true, so StartWheelMotors
                    // keeps returning false until StopWheelMotors runs.
                    await Task.Delay(WheelMotorPulseDelay, cancellationToken);
                }
            }
            catch (TaskCanceledException)
            {

            }

        }, cancellationToken);
        return Task.FromResult(true);
    }

    /// <summary>
    /// In iDigiCore we used to start wheel motors with this command: RealTimeData.ControlRealTimeModeWithPower(digitalMode:1, digitalSpeed:0, isAutoMode:1, leftPower:34, rightPower:34, cuttingDiskPower:0)
    /// </summary>
    /// <returns></returns>
    public async Task<bool> StopWheelMotors()
    {
        // Returns false when no loop is running, without sending any command.
        if (!_wheelMotorRunning)
            return false;

        // Cleared before the cut command so the loop cannot send another ramp value after it,
        // though a pass already past its check may still send one.
        _wheelMotorRunning = false;

        var result = await SendHelper.ExecFunction(string.Format(WheelMotorPowerMessage, WheelMotorCutPower, WheelMotorCutPower));
        return !result.Failed;
    }

    /// <summary>
    /// G3 runs its wheels only together (different power per wheel crashes the mower, see
    /// SetWheelMotorsPower), so a single wheel is not started and false is returned.
    /// </summary>
    public Task<bool> StartLeftWheelMotor(sbyte power, CancellationToken cancellationToken) => RefuseSingleWheel("left");

    public Task<bool> StartRightWheelMotor(sbyte power, CancellationToken cancellationToken) => RefuseSingleWheel("right");

    /// <summary>
    /// Both wheels stop, as one wheel alone can't be left running on G3.
    /// </summary>
    public Task<bool> StopLeftWheelMotors() => StopWheelMotors();

    public Task<bool> StopRightWheelMotors() => StopWheelMotors();

    private Task<bool> RefuseSingleWheel(string wheel)
    {
        _logger.Warn("G3 can't run the {Wheel} wheel motor alone", wheel);
        return Task.FromResult(false);
    }

    public async Task InitializeWheelMotors()
    {
        // Sends a general mower stop command rather than a wheel power command.
        await SendHelper.ExecFunction(MowerCommandsStopMessage, null, MowerCommandsStopTimeoutMs);
    }

    public Task<int?> GetWheelMotorType() =>
        SendHelper.GetNullableInt32(WheelMotorTypeMessage, WheelMotorTypeValue);


    public async Task<ReadyState> GetReadyState()
    {
        var state = await _mowerStateFunc();
        // Flags are combined, so a locked mower with an active stop button reports Available,
        // Locked and StopButtonActive together.
        var result = ReadyState.Available;

        if (state.Locked)
            result |= ReadyState.Locked;

        if (state.StopButtonActive)
            result |= ReadyState.StopButtonActive;

        return result;
    }
    #endregion

    #region Cache helpers

    public override async Task RenewCache()
    {
        await RenewWheelMotorCache();
    }

    /// <summary>
    /// One GetAll call fills all six values; any key missing from the response clears its cached
    /// value to null.
    /// </summary>
    private async Task RenewWheelMotorCache()
    {
        var response = await SendHelper.GetAll(WheelMotorDataMessage);

        if (response.TryGetValue(WheelMotorSpeedLeftValue, out var speedLeftValue))
            SpeedLeft = Convert.ToInt16(speedLeftValue.Value);
        else
            SpeedLeft = null;

        if (response.TryGetValue(WheelMotorSpeedRightValue, out var speedRightValue))
            SpeedRight = Convert.ToInt16(speedRightValue.Value);
        else
            SpeedRight = null;

        if (response.TryGetValue(WheelMotorCurrentLeftValue, out var speedCurrentLeftValue))
            CurrentLeft = Convert.ToInt16(speedCurrentLeftValue.Value);
        else
            CurrentLeft = null;

        if (response.TryGetValue(WheelMotorCurrentRightValue, out var speedCurrentRightValue))
            CurrentRight = Convert.ToInt16(speedCurrentRightValue.Value);
        else
            CurrentRight = null;

        if (response.TryGetValue(WheelMotorPowerLeftValue, out var powerLeftValue))
            PowerLeft = Convert.ToInt16(powerLeftValue.Value);
        else
            PowerLeft = null;

        if (response.TryGetValue(WheelMotorPowerRightValue, out var powerRightValue))
            PowerRight = Convert.ToInt16(powerRightValue.Value);
        else
            PowerRight = null;
    }
    #endregion
}
