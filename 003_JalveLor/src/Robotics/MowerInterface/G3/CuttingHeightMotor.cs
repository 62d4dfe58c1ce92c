/*
 * Reads and drives the cutting height motor. Height, motor current, fault and status come from one
 * settings query, read singly or refreshed together by RenewCache. The target height lives in a
 * field: SetTargetHeight and SetRelativeTargetHeight store it, and GoToTargetHeight and Calibrate
 * send it with an action code. A target therefore has to be set before moving, or height 0 is
 * sent. Relative heights 1 to 9 map to millimetres as 20 + (n - 1) * 5. Offsets are not supported.
 */
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G3;

public class CuttingHeightMotor : ComponentBase, ICuttingHeightMotor, IComponentReady {
    /// <summary>
    /// {0} fills both targetHeight and initialHeight and {1} is the action code, and the template
    /// itself is also passed to CanExecuteCommand to decide whether the command with downCut can be
    /// used.
    /// </summary>
    public const string CuttingMotorSetHeightMessage = "SystemSettings.SetCuttingHeight(targetHeight:{0}, initialHeight:{0}, action:{1}, downCut:0)";
    private const string CuttingHeightDataMessage = "SystemSettings.GetCuttingHeight()";
    private const string CuttingMotorSetHeightMessageOld = "SystemSettings.SetCuttingHeight(targetHeight:{0}, initialHeight:{0}, action:{1})";
    private const string HeightMotorEnableMessage = "HardwareControl.HeightMotorEnable()";
    private const string CuttingMotorHeightValue = "currentHeight";
    private const string CuttingMotorCurrentValue = "motorCurrent";
    private const string CuttingHeightFaultValue = "cuttingHeightFault";
    private const string CuttingHeightStatusValue = "cuttingHeightStatus";
    /// <summary>
    /// Action codes for the {1} slot, followed by the cuttingHeightStatus values that IsIdle and
    /// HasError compare against.
    /// </summary>
    private const int GoToHeightAction = 0;
    private const int CalibrateAction = 1;
    private const int IdleStatus = 0;
    private const int ErrorStatus = 4;

    private readonly Func<Task<MowerState>> _mowerStateFunc;
    /// <summary>
    /// Starts at 0 and is only changed by SetTargetHeight, so GetTargetHeight never returns null
    /// and ignores its cached flag.
    /// </summary>
    private byte _targetHeight;

    public CuttingHeightMotor(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, cacheEnabled, expiresAfter) {
        _mowerStateFunc = mowerStateFunc;
    }

    [CacheInclude]
    protected byte? CuttingHeight { get; set; }

    [CacheInclude]
    protected short? MotorCurrent { get; set; }

    [CacheInclude]
    protected byte? Fault { get; set; }

    [CacheInclude]
    protected byte? HeightStatus { get; set; }


    public async Task<byte?> GetCuttingHeight(bool cached = true) {
        return await GetPropertyValue<byte?>(nameof(CuttingHeight), CuttingHeightDataMessage, CuttingMotorHeightValue, null, cached);
    }

    /// <summary>
    /// Converts the millimetre reading to the 1 to 9 scale, for example 45 mm gives (45 - 20) / 5 +
    /// 1 = 6.
    /// </summary>
    public async Task<byte?> GetRelativeCuttingHeight(bool cached = true) {
        var height = await GetCuttingHeight(cached);
        return ConvertToPreScaledHeight(height);
    }

    public async Task<short?> GetMotorCurrent(bool cached = true) {
        return await GetPropertyValue<short?>(nameof(MotorCurrent), CuttingHeightDataMessage, CuttingMotorCurrentValue, null, cached);
    }

    public Task<bool> SetTargetHeight(byte height) {
        _targetHeight = height;
        return Task.FromResult(true);
    }

    public async Task<byte?> GetTargetHeight(bool cached = true) {
        return await Task.FromResult(_targetHeight);
    }

    /// <summary>
    /// Only 1 to 9 is accepted, which covers 20 to 60 mm, and a valid value is stored as the target
    /// and then sent straight away.
    /// </summary>
    public async Task<bool> SetRelativeTargetHeight(byte preScaledHeight) {
        if (preScaledHeight is < 1 or > 9)
            return false;
        var mmHeight = ConvertToMmHeight(preScaledHeight);
        if (!mmHeight.HasValue)
            return false;
        if (!await SetTargetHeight(mmHeight.Value))
            return false;
        return await GoToTargetHeight();
    }

    public async Task<bool> GoToTargetHeight() {
        IResponse? result;
        // When the mower accepts the newer command, that format with downCut:0 is used, otherwise
        // the older format without that parameter.
        if (SendHelper.CanExecuteCommand(CuttingMotorSetHeightMessage)) {
            result = await SendHelper.ExecFunction(string.Format(CuttingMotorSetHeightMessage, _targetHeight, GoToHeightAction));
        } else {
            result = await SendHelper.ExecFunction(string.Format(CuttingMotorSetHeightMessageOld, _targetHeight, GoToHeightAction));
        }
        // A null response counts as failure as well as a response flagged Failed.
        return result is { Failed: false };
    }

    public async Task<bool> Calibrate() {
        IResponse? result;
        if (SendHelper.CanExecuteCommand(CuttingMotorSetHeightMessage)) {
            result = await SendHelper.ExecFunction(string.Format(CuttingMotorSetHeightMessage, _targetHeight, CalibrateAction));
        } else {
            result = await SendHelper.ExecFunction(string.Format(CuttingMotorSetHeightMessageOld, _targetHeight, CalibrateAction));
        }
        return result is { Failed: false };
    }

    public async Task<bool> EnableHeightMotor() {
        return (await SendHelper.ExecFunction(HeightMotorEnableMessage)).Failed == false;
    }

    /// <summary>
    /// Offsets cannot be set or read on this model, so setting reports false and reading returns
    /// two nulls.
    /// </summary>
    public async Task<bool> SetOffset(short offsetLeft, short offsetRight) {
        return await Task.FromResult(false);
    }

    public async Task<(short? LeftOffset, short? RightOffset)> GetOffset() {
        return await Task.FromResult((((short?)null), ((short?)null)));
    }

    public async Task<byte?> GetCuttingHeightFault(bool cached = true) {
        return await GetPropertyValue<byte?>(nameof(Fault), CuttingHeightDataMessage, CuttingHeightFaultValue, null, cached);
    }

    /// <summary>
    /// Null means the status could not be read, and only status 0 counts as idle.
    /// </summary>
    public async Task<bool?> IsIdle(bool cached = true) {
        var status = await GetPropertyValue<byte?>(nameof(HeightStatus), CuttingHeightDataMessage, CuttingHeightStatusValue, null, cached);
        if (!status.HasValue)
            return null;
        return status == IdleStatus;
    }

    /// <summary>
    /// Only status 4 counts as an error, so any other known status returns false.
    /// </summary>
    public async Task<bool?> HasError(bool cached = true) {
        var status = await GetPropertyValue<byte?>(nameof(HeightStatus), CuttingHeightDataMessage, CuttingHeightStatusValue, null, cached);
        if (!status.HasValue)
            return null;
        return status == ErrorStatus;
    }

    #region IComponentReady implementation

    /// <summary>
    /// Flags are added on top of Available, for example a locked mower reports Available | Locked.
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

    #endregion

    public override async Task RenewCache() {
        await RenewCuttingMotor();
    }

    /// <summary>
    /// As with the other refreshes, a key missing from the reply sets its property to null instead
    /// of keeping the old value.
    /// </summary>
    private async Task RenewCuttingMotor() {
        var result = await SendHelper.GetAll(CuttingHeightDataMessage);
        if (result.TryGetValue(CuttingMotorCurrentValue, out var motorCurrentAsRf)) {
            MotorCurrent = Convert.ToInt16(motorCurrentAsRf.Value);
        } else {
            MotorCurrent = null;
        }
        if (result.TryGetValue(CuttingMotorHeightValue, out var cuttingHeightAsRf)) {
            CuttingHeight = Convert.ToByte(cuttingHeightAsRf.Value);
        } else {
            CuttingHeight = null;
        }


        if (result.TryGetValue(CuttingHeightFaultValue, out var faultAsRf)) {
            Fault = Convert.ToByte(faultAsRf.Value);
        } else {
            Fault = null;
        }

        if (result.TryGetValue(CuttingHeightStatusValue, out var statusAsRf)) {
            HeightStatus = Convert.ToByte(statusAsRf.Value);
        } else {
            HeightStatus = null;
        }
    }

    /// <summary>
    /// Integer division truncates, so 47 mm gives 27 / 5 = 5, plus 1 = 6, the same as 45 mm.
    /// </summary>
    private byte? ConvertToPreScaledHeight(byte? cuttingHeightMm) {
        if (!cuttingHeightMm.HasValue)
            return null;
        var mm = cuttingHeightMm.Value;
        var preScaledHeight = (mm - 20) / 5 + 1;
        return (byte)preScaledHeight;
    }

    private byte? ConvertToMmHeight(byte? preScaledHeight) {
        if (!preScaledHeight.HasValue)
            return null;
        // Inverse of the conversion above, for example step 9 gives 20 + 8 * 5 = 60 mm.
        var cuttingHeightMm = 20 + ((preScaledHeight.Value - 1) * 5);
        return (byte)cuttingHeightMm;
    }
}
