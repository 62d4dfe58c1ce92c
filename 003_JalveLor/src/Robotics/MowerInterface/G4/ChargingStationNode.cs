/*
 * Reads identity and state from a charging station and sends it LED, power, test-mode, restart,
 * serial-number and reset commands. Each one is a text command sent through the inherited
 * SendHelper to the single node given at construction. Getters pick one named field out of the
 * reply and fall back to a default when the helper returns null. Setters report success as the
 * reply not being marked Failed.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class ChargingStationNode : NoCacheComponentBase, IChargingStationNode
    {
        /// <summary>
        /// Target node for every command in this class; it is supplied by the caller and never
        /// replaced.
        /// </summary>
        private readonly MowerNode _mainNode;

        /// <summary>
        /// Command texts; those with {0} or {1} placeholders are completed with string.Format
        /// before sending.
        /// </summary>
        private const string DeviceSerialNumberMessage = "System.GetSerialNumber()";
        private const string GetModelMessage = "System.GetModel()";
        private const string GetBoardTypeMessage = "HwInfo.GetBoardType()";
        private const string GetProductionTimeMessage = "HwInfo.GetProductionTime()";
        private const string GetFirmwareMessage = "System.GetSwPackageVersionString()";

        private const string LedSetModeMessage = "Led.SetMode(index:{0},mode:{1})";
        private const string LedGetModeMessage = "Led.GetMode(index:{0})";

        private const string SetPowerOutMessage = "CSPower.SetPowerOut(enabled:{0})";
        private const string SetCssTestModeMessage = "CSStatusIndicator.SetTestMode(testMode: {0})";

        private const string NormalRestartMessage = "SystemRestart.NormalRestart()";
        private const string SetSerialNumberMessage = "System.SetSerialNumber(serialNumber:{0})";
        private const string StoreSettingsMessage = "Settings.StoreSettings()";

        private const string IsMowerDockedMessage = "DockingSensor.IsDocked(index: 0)";
        private const string ResetToUserDefaultMessage = "System.ResetToUserDefault()";

        /// <summary>
        /// Field names read out of the replies to the commands above.
        /// </summary>
        private const string DockedValue = "docked";
        private const string GetBoardTypeValue = "boardType";
        private const string GetFirmwareValue = "swPackageVersion";
        private const string GetProductionTimeValue = "productionTime";
        private const string GetSerialNumberValue = "serialNumber";
        private const string GetModelTypeValue = "deviceType";
        private const string GetModelVariantValue = "deviceVariant";
        private const string GetLedModeValue = "mode";

        public ChargingStationNode(MowerNode mainNode, SendHelper sendHelper) : base(sendHelper)
        {
            _mainNode = mainNode;
        }

        public async Task<Version> GetDeviceBoardMain()
        {
            return await SendHelper.GetVersion(GetBoardTypeMessage, GetBoardTypeValue, _mainNode, true, 0);
        }

        public async Task<string> GetCurrentSoftware()
        {
            return await SendHelper.GetString(GetFirmwareMessage, GetFirmwareValue, _mainNode) ?? string.Empty;
        }

        public async Task<DateTime> GetProductionTime()
        {
            // A null reply becomes DateTime.MinValue, so callers must test for that value rather
            // than for null.
            return await SendHelper.GetNullableDateTime(GetProductionTimeMessage, GetProductionTimeValue, _mainNode) ?? DateTime.MinValue;
        }

        public async Task<UInt32> GetSerialNumber()
        {
            // A null reply becomes 0, so a missing serial number cannot be told apart from a real
            // value of 0.
            return (await SendHelper.GetNullableUInt32(DeviceSerialNumberMessage, GetSerialNumberValue, _mainNode)) ?? 0;
        }


        /// <summary>
        /// Type and variant come from the same GetModel command but different reply fields, so
        /// reading both costs two round trips.
        /// </summary>
        public async Task<UInt32> GetDeviceType()
        {
            return (await SendHelper.GetNullableUInt32(GetModelMessage, GetModelTypeValue, _mainNode)) ?? 0;
        }

        public async Task<UInt32> GetDeviceVariant()
        {
            return (await SendHelper.GetNullableUInt32(GetModelMessage, GetModelVariantValue, _mainNode)) ?? 0;
        }

        public async Task<LedMode> GetLedMode(CsLedPosition position)
        {
            // The position is cast to int so its numeric value, not its enum name, goes into the
            // command; a null reply is cast to LedMode as 0.
            return (LedMode)(await SendHelper.GetNullableUInt32(string.Format(LedGetModeMessage, (int)position), GetLedModeValue, _mainNode) ?? 0);
        }

        public async Task<bool> SetLedMode(CsLedPosition position, LedMode mode)
        {
            // True only when the reply is not marked Failed; position and mode are sent as
            // integers, e.g. position 1 and mode 2 give Led.SetMode(index:1,mode:2).
            return !(await SendHelper.ExecFunction(string.Format(LedSetModeMessage, (int)position, (int)mode), _mainNode)).Failed;
        }

        public async Task<bool> SetCSStatusIndicatorTestMode(bool enabled)
        {
            // A bool formats as True or False, so the command text reads
            // CSStatusIndicator.SetTestMode(testMode: True) when enabled.
            return !(await SendHelper.ExecFunction(string.Format(SetCssTestModeMessage, enabled), _mainNode)).Failed;
        }

        public async Task<bool> SetPowerOut(bool enabled)
        {
            return !(await SendHelper.ExecFunction(string.Format(SetPowerOutMessage, enabled), _mainNode)).Failed;
        }

        public async Task RestartDevice()
        {
            // The reply is awaited but not inspected, so the caller learns nothing about whether
            // the restart was accepted.
            await SendHelper.ExecFunction(NormalRestartMessage, _mainNode);
        }

        public async Task<bool> StoreMainSettings()
        {
            return !(await SendHelper.ExecFunction(StoreSettingsMessage, _mainNode)).Failed;
        }

        public async Task<bool> SetSerialNumber(UInt32 serialNumber)
        {
            // The unsigned value is written in decimal into the command, e.g. 1234 gives
            // System.SetSerialNumber(serialNumber:1234).
            return !(await SendHelper.ExecFunction(string.Format(SetSerialNumberMessage, serialNumber), _mainNode)).Failed;
        }

        public async Task<bool?> IsMowerDocked()
        {
            // Unlike the other getters, null is passed through, so callers see three outcomes:
            // docked, not docked, or no answer. Only docking sensor index 0 is asked.
            return await SendHelper.GetNullableBoolean(IsMowerDockedMessage, DockedValue, _mainNode);
        }

        public bool ResetToUserDefaultCanExecute()
        {
            // Synchronous check on the same command text that ResetToUserDefault sends; that
            // method does not call this itself, so callers check first if they need to.
            return SendHelper.CanExecuteCommand(ResetToUserDefaultMessage, _mainNode);
        }

        public async Task<bool> ResetToUserDefault()
        {
            return !(await SendHelper.ExecFunction(ResetToUserDefaultMessage, _mainNode)).Failed;
        }
    }
}
