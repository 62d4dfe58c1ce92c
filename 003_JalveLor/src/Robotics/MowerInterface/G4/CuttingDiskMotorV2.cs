/*
 * Drives one blade motor, picked by MotorIndex, through a control board that also answers the
 * imbalance detector commands. Speed, current, set-speed, run and brake commands all carry the
 * motor index, while test mode and the warning sound go to the main node. Starting has no power-on
 * step: it plays the sound, sets speed and runs. Imbalance measurement always runs on the control
 * board and uses the group only when the board can run the grouped start. It first clears old data
 * and waits 2 s. If the clear fails, every mapped position gets NotAvailable.
 */
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.G4.Components;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G4;

public class CuttingDiskMotorV2 : CuttingDiskImbalanceBase, ICuttingDiskMotor, IComponentReady
{
    // Static
    private const string CuttingDiskCurrentMessage = "BladeMotorV2.GetMeasuredCurrent(motor:{0})";
    private const string CuttingDiskSpeedMessage = "BladeMotorV2.GetMeasuredSpeed(motor:{0})";
    private const string CuttingDiskBrakeMessage = "BladeMotorV2.Brake(motor:{0})";
    private const string CuttingDiskStartMessage = "BladeMotorV2.Run(motor:{0})";
    private const string CuttingDiskSetSpeedMessage = "BladeMotorV2.SetSpeed(motor:{0}, speed:{1})";
    private const string EnableTestModeMessage = "SafetySupervisor.EnableTestMode()";
    private const string PlayWarningSoundMessage = "Sound.SetSoundType(soundType:SOUND_START_CUTTING)";
    private const string IsBladeBalancedMessage = "ImbalancedBladeDetector.IsBladeBalanced()";
    private const string IsMeasurementPendingMessage = "ImbalancedBladeDetector.IsMeasurementPending()";
    private const string StartMeasurementMessage = "ImbalancedBladeDetector.StartMeasurement()";

    private const string CuttingDiskSpeedValue = "speed";
    private const string BladeBalancedValue = "isBladeBalanced";
    private const string BladeBalancedMeasurementPendingValue = "status";
    private const string CuttingDiskCurrentValue = "current";

    /// <summary>
    /// _motorNode is used only to build ComponentInfo; every command from this class goes to
    /// _controlBoard or _mainNode.
    /// </summary>
    private readonly MowerNode _motorNode;
    private readonly MowerNode _mainNode;
    private readonly MowerNode _controlBoard;
    private readonly string _group;
    private readonly Dictionary<CuttingDiskPosition, int> _positionToIndexDictionary;
    private readonly Func<Task<MowerState>> _mowerStateFunc;

    public CuttingDiskMotorV2(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper, MowerNode motorNode,
        MowerNode mainNode, MowerNode controlBoard, byte motorIndex, bool cacheEnabled, TimeSpan expiresAfter,
        string group = null, Dictionary<CuttingDiskPosition, int> positionToIndexDictionary = null) : base(sendHelper)
    {
        _controlBoard = controlBoard;
        _motorNode = motorNode;
        _mainNode = mainNode;
        _mowerStateFunc = mowerStateFunc;
        _group = group;
        _positionToIndexDictionary = positionToIndexDictionary;
        // Substituted into each BladeMotorV2 command; index 0 gives, for example,
        // BladeMotorV2.Brake(motor:0).
        MotorIndex = motorIndex;
        ComponentInfo = new CuttingDiskComponent(_motorNode, sendHelper, cacheEnabled, expiresAfter);
    }

    public byte MotorIndex { get; }
    public IComponentInfo ComponentInfo { get; }
    /// <summary>
    /// Set before the command is sent, so it holds the requested speed even when the command fails.
    /// </summary>
    private short? TargetSpeed { get; set; }

    public async Task<bool?> GetBladeBalancedMeasurementPending(bool cached = true)
    {
        // Balance status queries go to the control board and carry no motor index.
        return await SendHelper.Get<bool?>(IsMeasurementPendingMessage, BladeBalancedMeasurementPendingValue,
            _controlBoard);
    }

    public async Task<BladeMotorBalanced> GetBladeBalanced(bool cached = true)
    {
        var bladesBalanced = await SendHelper.Get<bool?>(IsBladeBalancedMessage, BladeBalancedValue, _controlBoard);
        if (bladesBalanced is null)
        {
            return BladeMotorBalanced.NotAvailable;
        }

        return bladesBalanced.Value ? BladeMotorBalanced.Balanced : BladeMotorBalanced.NotBalanced;
    }

    public async Task<bool> StartMeasureBladeBalanced()
    {
        var result = await SendHelper.ExecFunction(StartMeasurementMessage, _controlBoard);
        return !result.Failed;
    }

    public async Task<int?> GetMotorSpeed(bool cached = true)
    {
        // Reads the reply values named speed and current, unlike the measuredSpeed and
        // measuredCurrent used by CuttingDiskMotor.
        return await SendHelper.Get<int?>(string.Format(CuttingDiskSpeedMessage, MotorIndex), CuttingDiskSpeedValue,
            _controlBoard);
    }

    public async Task<short?> GetMotorCurrent(bool cached = true)
    {
        return await SendHelper.Get<short?>(string.Format(CuttingDiskCurrentMessage, MotorIndex), CuttingDiskCurrentValue, _controlBoard);
    }

    public async Task<bool> SetCuttingDiskSpeed(short speed)
    {
        TargetSpeed = speed;

        // For MotorIndex 1 and speed 2000 the command becomes BladeMotorV2.SetSpeed(motor:1,
        // speed:2000).
        var result = await SendHelper.ExecFunction(
            string.Format(CuttingDiskSetSpeedMessage, MotorIndex, TargetSpeed),
            _controlBoard);
        return !result.Failed;
    }

    public async Task<bool> StartCuttingDisk(short speed, CancellationToken cancellationToken)
    {
        // The sound's result is ignored. A failed speed set returns false before Run is sent.
        await SendHelper.ExecFunction(PlayWarningSoundMessage, _mainNode, 500);

        if (!await SetCuttingDiskSpeed(speed))
        {
            return false;
        }

        var result = await SendHelper.ExecFunction(string.Format(CuttingDiskStartMessage, MotorIndex), _controlBoard);
        return !result.Failed;
    }

    public async Task<bool> EnableCuttingDisk()
    {
        var result = await SendHelper.ExecFunction(EnableTestModeMessage, _mainNode);
        return !result.Failed;
    }

    public async Task<bool> StopCuttingDisk()
    {
        // Only a brake command is sent, with no separate off step.
        var result = await SendHelper.ExecFunction(string.Format(CuttingDiskBrakeMessage, MotorIndex), _controlBoard);
        return !result.Failed;
    }

    public async Task<ReadyState> GetReadyState()
    {
        var mowerState = await _mowerStateFunc.Invoke();
        ReadyState state = ReadyState.Available;

        ReadyState trimState = mowerState.StopButtonActive ? ReadyState.StopButtonActive : 0;
        // Each flag is added only when its condition holds. With the stop button active and the
        // mower folded, the result is Available | StopButtonActive | Folded.
        ReadyState foldedState = mowerState.Folded ? ReadyState.Folded : 0;

        return state | trimState | foldedState;
    }

    public async Task PlayWarningSound()
    {
        await PlayWarningSound(_mainNode);
    }

    public async Task<List<CuttingDiskImbalance>> GetCuttingDiskImbalanceMeasurement(CancellationToken cancellationToken)
    {
        // This check decides only whether the group is used; the measurement runs on the control
        // board either way.
        var isGroupAvailable = IsGroupAvailable(_controlBoard, _group);
        var group = isGroupAvailable ? _group : null;

        // A failed preparation gives one NotAvailable entry per mapped position, or an empty list
        // when the map is null.
        if (!await DoPreMeasurementTasks(cancellationToken))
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

        return await GetCuttingDiskImbalanceMeasurement(_controlBoard, group, _positionToIndexDictionary,
            cancellationToken);
    }

    private async Task<bool> DoPreMeasurementTasks(CancellationToken cancellationToken)
    {
        // Only the clear is checked; no power-on command is sent before measuring.
        var result = await ClearImbalance(_controlBoard);
        if (!result)
        {
            return false;
        }

        // Waits 2 s after clearing; cancellation throws instead of returning false.
        await Task.Delay(2000, cancellationToken);

        return true;
    }
}
