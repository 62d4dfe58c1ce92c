/*
 * Drives a single blade motor through a motor-control node: it reads speed, current and balance
 * status, sets speed, starts the disk after a warning sound, and stops it with brake then off.
 * Test-mode and sound commands go to the main node instead. For an imbalance measurement it first
 * checks whether the main node can run the grouped start. If so, the whole measurement runs there
 * with the group; if not, it runs on the motor-control node without one. Preparation clears old
 * imbalance data and switches the motor on, and if it fails, every mapped position gets
 * NotAvailable.
 */
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.G4.Components;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G4;

public class CuttingDiskMotor : CuttingDiskImbalanceBase, ICuttingDiskMotor, IComponentReady
{
    // Static
    private const string CuttingDiskCurrentMessage = "BladeMotor.GetMeasuredCurrent()";
    private const string CuttingDiskSpeedMessage = "BladeMotor.GetMeasuredSpeed()";
    private const string CuttingDiskBrakeMessage = "BladeMotor.Brake()";
    private const string CuttingDiskOffMessage = "BladeMotor.Off()";
    private const string CuttingDiskOnMessage = "BladeMotor.On()";
    private const string CuttingDiskStartMessage = "BladeMotor.Run()";
    private const string CuttingDiskSetSpeedMessage = "BladeMotor.SetSpeed(speed:{0})";
    private const string EnableTestModeMessage = "SafetySupervisor.EnableTestMode()";
    private const string PlayWarningSoundMessage = "Sound.SetSoundType(soundType:SOUND_START_CUTTING)";
    private const string IsBladeBalancedMessage = "ImbalancedBladeDetector.IsBladeBalanced()";
    private const string IsMeasurementPendingMessage = "ImbalancedBladeDetector.IsMeasurementPending()";
    private const string StartMeasurementMessage = "ImbalancedBladeDetector.StartMeasurement()";

    private const string CuttingDiskSpeedValue = "measuredSpeed";
    private const string BladeBalancedValue = "isBladeBalanced";
    private const string BladeBalancedMeasurementPendingValue = "status";
    private const string CuttingDiskCurrentValue = "measuredCurrent";

    /// <summary>
    /// _motorControl takes the motor and detector commands. _mainNode takes test mode, the warning
    /// sound and, when the group is available, the whole measurement.
    /// </summary>
    private readonly MowerNode _motorControl;
    private readonly MowerNode _mainNode;
    private readonly string _group;
    /// <summary>
    /// Maps each disk position to the result index queried from the node. It may be null, and then
    /// imbalance measurements return empty lists.
    /// </summary>
    private readonly Dictionary<CuttingDiskPosition, int> _positionToIndexDictionary;
    /// <summary>
    /// Invoked on each GetReadyState call to fetch the current mower state.
    /// </summary>
    private readonly Func<Task<MowerState>> _mowerStateFunc;

    public CuttingDiskMotor(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper, MowerNode motorControl,
        MowerNode mainNode, bool cacheEnabled, TimeSpan expiresAfter, string group = null,
        Dictionary<CuttingDiskPosition, int> positionToIndexDictionary = null) : base(sendHelper)
    {
        _motorControl = motorControl;
        _mainNode = mainNode;
        _mowerStateFunc = mowerStateFunc;
        _group = group;
        _positionToIndexDictionary = positionToIndexDictionary;
        ComponentInfo = new CuttingDiskComponent(_motorControl, sendHelper, cacheEnabled, expiresAfter);
    }


    public IComponentInfo ComponentInfo { get; }
    /// <summary>
    /// Set before the command is sent, so it keeps the requested speed even when sending fails.
    /// </summary>
    private short? TargetSpeed { get; set; }

    public async Task<bool?> GetBladeBalancedMeasurementPending(bool cached = true)
    {
        return await SendHelper.Get<bool?>(IsMeasurementPendingMessage, BladeBalancedMeasurementPendingValue,
            _motorControl);
    }

    /// <summary>
    /// A null reply maps to NotAvailable, true to Balanced and false to NotBalanced.
    /// </summary>
    public async Task<BladeMotorBalanced> GetBladeBalanced(bool cached = true)
    {
        var bladesBalanced = await SendHelper.Get<bool?>(IsBladeBalancedMessage, BladeBalancedValue, _motorControl);
        if (bladesBalanced is null)
        {
            return BladeMotorBalanced.NotAvailable;
        }

        return bladesBalanced.Value ? BladeMotorBalanced.Balanced : BladeMotorBalanced.NotBalanced;
    }

    public async Task<bool> StartMeasureBladeBalanced()
    {
        var result = await SendHelper.ExecFunction(StartMeasurementMessage, _motorControl);
        return !result.Failed;
    }

    public async Task<int?> GetMotorSpeed(bool cached = true)
    {
        return await SendHelper.Get<int?>(CuttingDiskSpeedMessage, CuttingDiskSpeedValue, _motorControl);
    }

    public async Task<short?> GetMotorCurrent(bool cached = true)
    {
        return await SendHelper.Get<short?>(CuttingDiskCurrentMessage, CuttingDiskCurrentValue, _motorControl);
    }

    public async Task<bool> SetCuttingDiskSpeed(short speed)
    {
        TargetSpeed = speed;

        // For speed 1500 the command becomes BladeMotor.SetSpeed(speed:1500).
        var result = await SendHelper.ExecFunction(string.Format(CuttingDiskSetSpeedMessage, TargetSpeed),
            _motorControl);
        return !result.Failed;
    }

    /// <summary>
    /// Steps run in this order: warning sound, power on, a 2 s wait, set speed, then run. The
    /// sound's result is not checked. A failure at on, speed or run returns false and skips the
    /// steps after it.
    /// </summary>
    public async Task<bool> StartCuttingDisk(short speed, CancellationToken cancellationToken)
    {
        await SendHelper.ExecFunction(PlayWarningSoundMessage, _mainNode, 500);

        var onResult = await SendHelper.ExecFunction(CuttingDiskOnMessage, _motorControl);
        if (onResult.Failed)
        {
            return false;
        }

        // Cancelling during this wait throws rather than returning false.
        await Task.Delay(2000, cancellationToken);

        if (!await SetCuttingDiskSpeed(speed))
        {
            return false;
        }

        var result = await SendHelper.ExecFunction(CuttingDiskStartMessage, _motorControl);
        return !result.Failed;
    }

    public async Task<bool> EnableCuttingDisk()
    {
        var result = await SendHelper.ExecFunction(EnableTestModeMessage, _mainNode);
        return !result.Failed;
    }

    public async Task<bool> StopCuttingDisk()
    {
        // Off is sent even when braking fails, because both commands run before either result is
        // checked.
        var brakeResult = await SendHelper.ExecFunction(CuttingDiskBrakeMessage, _motorControl);
        var offResult = await SendHelper.ExecFunction(CuttingDiskOffMessage, _motorControl);
        return !brakeResult.Failed && !offResult.Failed;
    }

    public async Task<ReadyState> GetReadyState()
    {
        var mowerState = await _mowerStateFunc.Invoke();
        ReadyState state = ReadyState.Available;

        // 0 adds no flag, so with the stop button released the result is just Available.
        ReadyState trimState = mowerState.StopButtonActive ? ReadyState.StopButtonActive : 0;

        return state | trimState;
    }

    public async Task PlayWarningSound()
    {
        await PlayWarningSound(_mainNode);
    }

    public async Task<List<CuttingDiskImbalance>> GetCuttingDiskImbalanceMeasurement(CancellationToken cancellationToken)
    {
        // Availability is checked on the main node. A usable group moves the clear, the start, the
        // polling and the result reads all to that node.
        var isGroupAvailable = IsGroupAvailable(_mainNode, _group);
        var node = isGroupAvailable ? _mainNode : _motorControl;
        var group = isGroupAvailable ? _group : null;

        // A failed preparation still returns one NotAvailable entry per mapped position. A failed
        // start inside the base method returns an empty list instead.
        if (!await DoPreMeasurementTasks(node, cancellationToken))
        {
            List<CuttingDiskImbalance> results = new List<CuttingDiskImbalance>();

            if (_positionToIndexDictionary == null)
            {
                return results;
            }

            foreach (var (position, index) in _positionToIndexDictionary)
            {
                results.Add(new CuttingDiskImbalance(position, BladeMotorBalanced.NotAvailable));
            }

            return results;
        }

        return await GetCuttingDiskImbalanceMeasurement(node, group, _positionToIndexDictionary,
            cancellationToken);
    }

    private async Task<bool> DoPreMeasurementTasks(MowerNode node, CancellationToken cancellationToken)
    {
        // Old imbalance data is cleared on the measuring node, but the motor is always switched on
        // through the motor-control node.
        var result = await ClearImbalance(node);
        if (!result)
        {
            return false;
        }
        
        // Start motor
        var onResult = await SendHelper.ExecFunction(CuttingDiskOnMessage, _motorControl);
        if (onResult.Failed)
        {
            return false;
        }

        // Gives the motor 2 s after power-on before measuring; cancellation throws here.
        await Task.Delay(2000, cancellationToken);
        
        return true;
    }
}
