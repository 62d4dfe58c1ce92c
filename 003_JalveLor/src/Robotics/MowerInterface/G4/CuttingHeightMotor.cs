/*
 * Drives a mower's cutting-height actuator by sending text commands through SendHelper and turning
 * the replies into heights, currents, flags and offsets. Most commands go to the motor-control
 * front node, while the height limits and EnableTestMode go to the main node. Heights use two
 * scales: millimetres on the wire, and a 1–9 step scale that SetRelativeTargetHeight and
 * GetRelativeCuttingHeight map through the percentage table and the configured maximum height.
 * Setting a target and moving to it are separate calls: SetTargetHeight or
 * SetRelativeTargetHeight, then GoToTargetHeight. GetReadyState reads the injected mower-state
 * function instead of the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class CuttingHeightMotor : NoCacheComponentBase, ICuttingHeightMotor, IComponentReady
    {
        public const string CuttingMotorDataMessage = "HeightMotor.GetCuttingHeightData()";
        public const string CuttingMotorCurrentMessage = "HeightController.GetMeasuredCurrent()";
        private const string CalibrateToTargetMessage = "HeightController.CalibrateToTargetHeight(checkRange: 1)";
        /// <summary>
        /// Templates containing {0} or {1} are filled by string.Format with the height or the two
        /// offsets before sending.
        /// </summary>
        private const string SetHeightValueWithoutRunningMotorMessage = "HeightMotor.SetHeightValueWithoutRunningMotor(height:{0})";
        private const string CalibrationNeededMessage = "HeightController.IsCalibrationNeeded()";
        private const string AdjustToTargetMessage = "HeightController.AdjustToTargetHeight()";
        private const string GetMeasuredHeightMessage = "HeightController.GetMeasuredHeight()";
        private const string SetTargetHeightMessage = "HeightController.SetTargetHeight(height: {0})";
        private const string GetTargetHeightMessage = "HeightController.GetTargetHeight()";
        private const string SetHeightMessage = "HeightMotor.SetHeight(height:{0})";
        private const string IsRunningMessage = "HeightMotor.IsRunning()";
        private const string IsRunningControllerMessage = "HeightController.IsRunning()";
        private const string IsFaultMessage = "HeightController.IsFault()";
        private const string EnableTestModeMessage = "SafetySupervisor.EnableTestMode()";
        private const string SetOffsetMessage = "HeightController.SetOffset(offsetHam1: {0}, offsetHam2: {1})";
        private const string GetMaxCuttingHeightMessage = "CuttingHeight.GetMaximumHeight()";
        private const string GetMinCuttingHeightMessage = "CuttingHeight.GetMinimumHeight()";
        private const string GetOffsetMessage = "HeightController.GetOffset()";

        /// <summary>
        /// Reply keys: each getter picks one named value out of the device reply by these names.
        /// </summary>
        private const string HeightValue = "height";
        private const string MotorCurrentValue = "motorCurrent";
        private const string CurrentValue = "current";
        private const string IsRunningValue = "isRunning";
        private const string IsFaultValue = "isFault";
        private const string IsCalibrationNeededValue = "isCalibrationNeeded";
        private const string LeftOffsetValue = "offsetHam1";
        private const string RightOffsetValue = "offsetHam2";

        /// <summary>
        /// Family and member name passed to CommandExists, to probe whether the node lists
        /// HeightController.GetMeasuredCurrent before choosing which current command to send.
        /// </summary>
        private const string HeightControllerFamily = "HeightController";
        private const string GetMeasuredCurrentMessage = "GetMeasuredCurrent";

        private readonly MowerNode _motorControlFrontNode;
        private readonly MowerNode _mainNode;
        private readonly Func<Task<MowerState>> _mowerStateFunc;
        /// <summary>
        /// Maximum height in millimetres, 40 by default, and the scale for both conversions; it
        /// must be nonzero, or the decimal division in ConvertToPreScaledHeight throws
        /// DivideByZeroException.
        /// </summary>
        private readonly byte _heightMotorMaxHeight;

        // This will be used to convert the percentage taken from the RN to mm taken from the mower
        // The max height is 40mm and the values represent the percentage of that value
        private readonly Dictionary<byte, byte> preCompiledToPercentageDictionary =
            new Dictionary<byte, byte>()
            {
                { 1, 0 },
                { 2, 13 },
                { 3, 25 },
                { 4, 38 },
                { 5, 50 },
                { 6, 63 },
                { 7, 75 },
                { 8, 88 },
                { 9, 100 },
            };

        /// <summary>
        /// Node roles are fixed here: motorControlFrontNode receives the height-controller and
        /// motor commands, and mainNode receives the limit queries and the test-mode command.
        /// </summary>
        public CuttingHeightMotor(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper, MowerNode motorControlFrontNode, MowerNode mainNode, bool cacheEnabled, TimeSpan expiresAfter, byte heightMotorMaxHeight = 40) : base(sendHelper)
        {
            _motorControlFrontNode = motorControlFrontNode;
            _mainNode = mainNode;
            _mowerStateFunc = mowerStateFunc;
            _heightMotorMaxHeight = heightMotorMaxHeight;
        }

        /// <summary>
        /// Returns the measured millimetre height reported by the HeightController, not the stored
        /// target.
        /// </summary>
        public virtual async Task<byte?> GetCuttingHeight(bool cached = true)
        {

            return await SendHelper.Get<byte?>(GetMeasuredHeightMessage, HeightValue, _motorControlFrontNode);
        }

        public virtual async Task<byte?> GetRelativeCuttingHeight(bool cached = true)
        {
            // With a 40 mm maximum, a measured 19 mm is 47.5 %, which falls between the 38 % and
            // 50 % entries, so step 4 is returned; a null reading stays null.
            var cuttingHeightMm = await GetCuttingHeight(cached);
            return ConvertToPreScaledHeight(cuttingHeightMm);
        }

        public virtual async Task<short?> GetMotorCurrent(bool cached = true)
        {
            // Feature probe: a node that lists HeightController.GetMeasuredCurrent is asked that
            // command and its current key is read; otherwise the HeightMotor data command's
            // motorCurrent key is used.
            if (SendHelper.CommandExists(HeightControllerFamily, GetMeasuredCurrentMessage, _motorControlFrontNode))
            {
                return await SendHelper.Get<short?>(CuttingMotorCurrentMessage, CurrentValue, _motorControlFrontNode);
            }
            return await SendHelper.Get<short?>(CuttingMotorDataMessage, MotorCurrentValue, _motorControlFrontNode);
        }

        public virtual async Task<byte?> GetMaximumHeight(bool cached = true)
        {
            // CuttingHeight.GetMaximumHeight()
            return await SendHelper.Get<byte?>(GetMaxCuttingHeightMessage, HeightValue, _mainNode);
        }

        public virtual async Task<byte?> GetMinimumHeight(bool cached = true)
        {
            // CuttingHeight.GetMinimumHeight()
            return await SendHelper.Get<byte?>(GetMinCuttingHeightMessage, HeightValue, _mainNode);
        }

        public virtual async Task<bool> SetTargetHeight(byte height)
        {
            // HeightController.SetTargetHeight(height: {0})
            var response = await SendHelper.ExecFunction(string.Format(SetTargetHeightMessage, height), _motorControlFrontNode);
            // Returns true unless the response is flagged Failed; no height value is read back to
            // confirm it.
            return !response.Failed;
        }

        public virtual async Task<bool> SetHeight(byte height)
        {
            // HeightMotor.SetHeight(height:{0})
            var response = await SendHelper.ExecFunction(string.Format(SetHeightMessage, height), _motorControlFrontNode);
            return !response.Failed;
        }

        public virtual async Task<bool> SetTargetHeightBeforeCalibration(byte height)
        {
            // HeightMotor.SetHeightValueWithoutRunningMotor(height:{0})
            var response = await SendHelper.ExecFunction(string.Format(SetHeightValueWithoutRunningMotorMessage, height), _motorControlFrontNode);
            return !response.Failed;
        }

        public virtual async Task<byte?> GetTargetHeight(bool cached = true)
        {
            return await SendHelper.Get<byte?>(GetTargetHeightMessage, HeightValue, _motorControlFrontNode);
        }

        public virtual async Task<bool> SetRelativeTargetHeight(byte preScaledHeight)
        {
            // A step outside 1–9 converts to null, and the method returns false without sending
            // anything; step 5 with a 40 mm maximum becomes ceiling(50/100*40) = 20 mm.
            var millimetersHeight = ConvertToMillimetersHeight(preScaledHeight);

            if (millimetersHeight == null)
            {
                return false;
            }

            return await SetTargetHeight((byte)millimetersHeight);
        }

        /// <summary>
        /// None of the setters send AdjustToTargetHeight themselves; this is the separate step that
        /// follows setting a target.
        /// </summary>
        public virtual async Task<bool> GoToTargetHeight()
        {
            // HeightController.AdjustToTargetHeight()
            var response = await SendHelper.ExecFunction(AdjustToTargetMessage, _motorControlFrontNode);
            return !response.Failed;
        }

        public virtual async Task<bool> Calibrate()
        {
            var response = await SendHelper.ExecFunction(CalibrateToTargetMessage, _motorControlFrontNode);
            return !response.Failed;
        }

        public virtual async Task<bool?> IsIdle(bool cached = true)
        {
            // Prefers HeightController.IsRunning when the node lists it, else falls back to
            // HeightMotor.IsRunning; either answer is inverted to mean idle, and a null reply
            // stays null rather than counting as idle.
            if (SendHelper.CommandExists(HeightControllerFamily, "IsRunning", _motorControlFrontNode))
            {
                var isRunning = await SendHelper.GetNullableBoolean(IsRunningControllerMessage, IsRunningValue, _motorControlFrontNode);
                return isRunning == null ? null : !isRunning;
            }

            var isMotorRunning = await SendHelper.GetNullableBoolean(IsRunningMessage, IsRunningValue, _motorControlFrontNode);
            return isMotorRunning == null ? null : !isMotorRunning;
        }

        public virtual async Task<bool?> HasError(bool cached = true)
        {
            return await SendHelper.GetNullableBoolean(IsFaultMessage, IsFaultValue, _motorControlFrontNode);
        }

        public virtual async Task<bool?> IsCalibrationNeeded(bool cached = true)
        {
            return await SendHelper.Get<bool?>(CalibrationNeededMessage, IsCalibrationNeededValue, _motorControlFrontNode, cached);
        }

        /// <summary>
        /// Enabling goes through the main node's safety supervisor test mode, not through a
        /// height-controller command.
        /// </summary>
        public virtual async Task<bool> EnableHeightMotor()
        {
            var response = await SendHelper.ExecFunction(EnableTestModeMessage, _mainNode);
            return !response.Failed;
        }

        public virtual async Task<bool> SetOffset(short offsetLeft, short offsetRight)
        {
            // Both offsets are negated before sending; unary minus on short yields an int, so
            // -32768 becomes 32768 in the command text instead of wrapping.
            var positiveOffsetLeft = -offsetLeft;
            var positiveOffsetRight = -offsetRight;

            var response = await SendHelper.ExecFunction(string.Format(SetOffsetMessage, positiveOffsetLeft, positiveOffsetRight), _motorControlFrontNode);
            return !response.Failed;
        }

        public virtual async Task<(short? LeftOffset, short? RightOffset)> GetOffset()
        {
            short? leftOffset = default;
            short? rightOffset = default;

            // One GetAll reply carries both offsets; a missing key leaves that side null, and
            // Convert.ToInt16 throws if a present value is not numeric or is out of short range.
            // Values are returned as the device reports them, without the negation that SetOffset
            // applies.
            var all = await SendHelper.GetAll(GetOffsetMessage, _motorControlFrontNode);
            if (all.TryGetValue(LeftOffsetValue, out var offsetH1Response))
            {
                leftOffset = Convert.ToInt16(offsetH1Response.Value);
            }

            if (all.TryGetValue(RightOffsetValue, out var offsetH2Response))
            {
                rightOffset = Convert.ToInt16(offsetH2Response.Value);
            }

            return (leftOffset, rightOffset);
        }

        public async Task<ReadyState> GetReadyState()
        {
            // State is read from the injected function on every call; nothing is asked of the
            // device.
            var state = await _mowerStateFunc();

            // Flags are combined with |=, so a stop button that is active while the mower is
            // folded gives Available | StopButtonActive | Folded.
            var result = ReadyState.Available;

            if (state.StopButtonActive == true) result |= ReadyState.Available;
            if (state.StopButtonActive == true) result |= ReadyState.StopButtonActive;
            if (state.Folded == true) result |= ReadyState.Folded;

            return result;
        }

        /// <summary>
        /// Steps 1–9 map to a percentage of the maximum, rounded up: step 2 is 13 % of 40 = 5.2,
        /// ceiling 6 mm. Step 9 is exactly the maximum, so the byte cast cannot overflow; null or
        /// any step outside 1–9 gives null.
        /// </summary>
        private byte? ConvertToMillimetersHeight(byte? preScaledHeight)
        {
            if (preScaledHeight == null || preScaledHeight < 1 || preScaledHeight > 9)
            {
                return default;
            }


            return (byte)Math.Ceiling(Convert.ToDecimal(preCompiledToPercentageDictionary.FirstOrDefault(x => x.Key == preScaledHeight).Value) / 100 * this._heightMotorMaxHeight);
        }

        /// <summary>
        /// Picks the largest step whose table percentage does not exceed the measured one: 6 mm of
        /// 40 is 15 %, giving step 2 (13 %), so a step→mm→step round trip returns the same step.
        /// The 0 % entry always matches, so Last never throws; 0 mm gives step 1, and heights above
        /// the maximum give step 9.
        /// </summary>
        private byte? ConvertToPreScaledHeight(byte? cuttingHeightMm)
        {
            if (cuttingHeightMm == null)
            {
                return default;
            }

            decimal percentage = Convert.ToDecimal(cuttingHeightMm.Value) / this._heightMotorMaxHeight * 100;
            return preCompiledToPercentageDictionary.Where(x => x.Value <= percentage).OrderBy(x => x.Value).Last().Key;
        }
    }
}
