/*
 * Variant of CuttingHeightMotor that sends the height-controller, height-motor, calibration and
 * status commands to the main node instead of the front node. Offset commands and the per-motor
 * current command go to the motor-control front node, stored here as _cuttingDeckNode. It
 * overrides every virtual member except GetTargetHeight, GetMaximumHeight and GetMinimumHeight, so
 * those keep the base's routing, and GetTargetHeight still reads from the front node. The base's
 * conversion helpers are private, so this class keeps its own copy of the step table and both
 * conversions for GetRelativeCuttingHeight and SetRelativeTargetHeight. It also adds a
 * GetMotorCurrent overload that reads one motor's current by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class CuttingHeightMotorP3 : CuttingHeightMotor
    {
        /// <summary>
        /// These private constants hide the base's same-named ones and hold the same command text,
        /// so the overrides here format their commands from this class's copies.
        /// </summary>
        private const string CuttingMotorDataMessage = "HeightMotor.GetCuttingHeightData()";
        private const string CuttingMotorCurrentMessage = "HeightController.GetMeasuredCurrent()";
        /// <summary>
        /// The only command not in the base: it asks for one motor's current, with the enum's
        /// integer value filled in as the index.
        /// </summary>
        private const string CuttingMotorIndividualCurrentMessage = "HeightController.GetMeasuredCurrentIndex(index:{0})";
        private const string CalibrateToTargetMessage = "HeightController.CalibrateToTargetHeight(checkRange: 1)";
        private const string SetHeightValueWithoutRunningMotorMessage = "HeightMotor.SetHeightValueWithoutRunningMotor(height:{0})";
        private const string CalibrationNeededMessage = "HeightController.IsCalibrationNeeded()";
        private const string AdjustToTargetMessage = "HeightController.AdjustToTargetHeight()";
        private const string GetMeasuredHeightMessage = "HeightController.GetMeasuredHeight()";
        private const string SetTargetHeightMessage = "HeightController.SetTargetHeight(height: {0})";
        private const string SetHeightMessage = "HeightMotor.SetHeight(height:{0})";
        private const string IsRunningMessage = "HeightMotor.IsRunning()";
        private const string IsRunningControllerMessage = "HeightController.IsRunning()";
        private const string IsFaultMessage = "HeightController.IsFault()";
        private const string EnableTestModeMessage = "SafetySupervisor.EnableTestMode()";
        private const string SetOffsetMessage = "HeightController.SetOffset(offsetHam1: {0}, offsetHam2: {1})";
        private const string GetOffsetMessage = "HeightController.GetOffset()";

        private const string HeightValue = "height";
        private const string MotorCurrentValue = "motorCurrent";
        private const string CurrentValue = "current";
        private const string IsRunningValue = "isRunning";
        private const string IsFaultValue = "isFault";
        private const string IsCalibrationNeededValue = "isCalibrationNeeded";
        private const string LeftOffsetValue = "offsetHam1";
        private const string RightOffsetValue = "offsetHam2";

        private const string HeightControllerFamily = "HeightController";
        private const string GetMeasuredCurrentMessage = "GetMeasuredCurrent";

        /// <summary>
        /// _cuttingDeckNode holds the same node that the base stores as its front node; _mainNode
        /// and _heightMotorMaxHeight duplicate the base's private copies.
        /// </summary>
        private readonly MowerNode _mainNode;
        private readonly MowerNode _cuttingDeckNode;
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
        /// All arguments are still passed to the base constructor, which keeps its own nodes and
        /// maximum for the members not overridden here.
        /// </summary>
        public CuttingHeightMotorP3(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper, MowerNode motorControlFrontNode, MowerNode mainNode, bool cacheEnabled, TimeSpan expiresAfter, byte heightMotorMaxHeight = 40) : base(mowerStateFunc, sendHelper, motorControlFrontNode, mainNode, cacheEnabled, expiresAfter, heightMotorMaxHeight)
        {
            _cuttingDeckNode = motorControlFrontNode;
            _mainNode = mainNode;
            _heightMotorMaxHeight = heightMotorMaxHeight;
        }

        /// <summary>
        /// Reads the measured height from the main node rather than the front node.
        /// </summary>
        public override async Task<byte?> GetCuttingHeight(bool cached = true)
        {
            // HeightController.GetMeasuredHeight()
            return await SendHelper.Get<byte?>(GetMeasuredHeightMessage, HeightValue, _mainNode);
        }

        public override async Task<byte?> GetRelativeCuttingHeight(bool cached = true)
        {
            // Uses the overridden GetCuttingHeight and this class's own ConvertToPreScaledHeight;
            // for example, 30 mm of 40 is 75 %, which gives step 7.
            var cuttingHeightMm = await GetCuttingHeight(cached);
            return ConvertToPreScaledHeight(cuttingHeightMm);
        }

        public override async Task<short?> GetMotorCurrent(bool cached = true)
        {
            // Same feature probe and fallback as the base, but asked of the main node.
            if (SendHelper.CommandExists(HeightControllerFamily, GetMeasuredCurrentMessage, _mainNode))
            {
                return await SendHelper.Get<short?>(CuttingMotorCurrentMessage, CurrentValue, _mainNode);
            }
            return await SendHelper.Get<short?>(CuttingMotorDataMessage, MotorCurrentValue, _mainNode);
        }

        public async Task<short?> GetMotorCurrent(CuttingHeightMotorIndex index)
        {
            // Per-motor reading from the deck node: the enum is cast to int for the index
            // argument, and the current key is read as a nullable short.
            return await SendHelper.GetNullableInt16(string.Format(CuttingMotorIndividualCurrentMessage, (int)index), CurrentValue, _cuttingDeckNode);
        }

        public override async Task<bool> SetTargetHeight(byte height)
        {
            // HeightController.SetTargetHeight(height: {0})
            var response = await SendHelper.ExecFunction(string.Format(SetTargetHeightMessage, height), _mainNode);
            return !response.Failed;
        }

        public override async Task<bool> SetHeight(byte height)
        {
            // HeightMotor.SetHeight(height:{0})
            var response = await SendHelper.ExecFunction(string.Format(SetHeightMessage, height), _mainNode);
            return !response.Failed;
        }

        public override async Task<bool> SetTargetHeightBeforeCalibration(byte height)
        {
            // HeightMotor.SetHeightValueWithoutRunningMotor(height:{0})
            var response = await SendHelper.ExecFunction(string.Format(SetHeightValueWithoutRunningMotorMessage, height), _mainNode);
            return !response.Failed;
        }

        public override async Task<bool> SetRelativeTargetHeight(byte preScaledHeight)
        {
            // Same 1–9 guard as the base, so an out-of-range step returns false and nothing is
            // sent; step 8 with a 40 mm maximum gives ceiling(35.2) = 36 mm, which the
            // SetTargetHeight override sends to the main node.
            var millimetersHeight = ConvertToMillimetersHeight(preScaledHeight);

            if (millimetersHeight == null)
            {
                return false;
            }

            return await SetTargetHeight((byte)millimetersHeight);
        }

        public override async Task<bool> GoToTargetHeight()
        {
            // HeightController.AdjustToTargetHeight()
            var response = await SendHelper.ExecFunction(AdjustToTargetMessage, _mainNode);
            return !response.Failed;
        }

        public override async Task<bool> Calibrate()
        {
            var response = await SendHelper.ExecFunction(CalibrateToTargetMessage, _mainNode);
            return !response.Failed;
        }

        public override async Task<bool?> IsIdle(bool cached = true)
        {
            // Same probe, fallback and inversion as the base, against the main node; a null reply
            // stays null.
            if (SendHelper.CommandExists(HeightControllerFamily, "IsRunning", _mainNode))
            {
                var isRunning = await SendHelper.GetNullableBoolean(IsRunningControllerMessage, IsRunningValue, _mainNode);
                return isRunning == null ? null : !isRunning;
            }

            var isMotorRunning = await SendHelper.GetNullableBoolean(IsRunningMessage, IsRunningValue, _mainNode);
            return isMotorRunning == null ? null : !isMotorRunning;
        }

        public override async Task<bool?> HasError(bool cached = true)
        {
            return await SendHelper.GetNullableBoolean(IsFaultMessage, IsFaultValue, _mainNode);
        }

        public override async Task<bool?> IsCalibrationNeeded(bool cached = true)
        {
            return await SendHelper.Get<bool?>(CalibrationNeededMessage, IsCalibrationNeededValue, _mainNode);
        }

        public override async Task<bool> EnableHeightMotor()
        {
            // Same as the base: test mode is enabled on the main node.
            var response = await SendHelper.ExecFunction(EnableTestModeMessage, _mainNode);
            return !response.Failed;
        }

        public override async Task<bool> SetOffset(short offsetLeft, short offsetRight)
        {
            // Negated as in the base and sent to the deck node, which is the same node the base
            // uses for offsets.
            var positiveOffsetLeft = -offsetLeft;
            var positiveOffsetRight = -offsetRight;

            var response = await SendHelper.ExecFunction(string.Format(SetOffsetMessage, positiveOffsetLeft, positiveOffsetRight), _cuttingDeckNode);
            return !response.Failed;
        }

        public override async Task<(short? LeftOffset, short? RightOffset)> GetOffset()
        {
            short? leftOffset = default;
            short? rightOffset = default;

            // Reads both offsets from the deck node in one reply; a missing key leaves that side
            // null, and values come back without negation.
            var all = await SendHelper.GetAll(GetOffsetMessage, _cuttingDeckNode);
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

        /// <summary>
        /// Copy of the base conversion: steps 1–9 become millimetres rounded up, and anything else
        /// becomes null; step 3 is 25 % of 40 = 10 mm.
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
        /// Largest step whose percentage does not exceed the measured one; the 0 % entry guarantees
        /// a match, so Last never throws, and 0 mm maps to step 1.
        /// </summary>
        private byte? ConvertToPreScaledHeight(byte? cuttingHeightMm)
        {
            if (cuttingHeightMm == null)
            {
                return default;
            }

            // A zero maximum makes this decimal division throw DivideByZeroException.
            decimal percentage = Convert.ToDecimal(cuttingHeightMm.Value) / this._heightMotorMaxHeight * 100;
            return preCompiledToPercentageDictionary.Where(x => x.Value <= percentage).OrderBy(x => x.Value).Last().Key;
        }
    }
}
