/*
 * Controls LEDs through a single HMI node, combining the packed-colour RGBLED.SetColor command
 * with LedSynchronizer mode commands for index 6. HMI.SetEnabled serves as the status-indicator
 * switch, with no retry on another node. The named top, centre and bottom colour methods answer
 * without sending: the getters give 0 and the setters give false, so colours change only through
 * SetColor with an explicit index.
 */
using JalveLor.Robotics.MowerInterface.Enumerations;
namespace JalveLor.Robotics.MowerInterface.G4
{
    public class LedP3 : NoCacheComponentBase, ILed
    {
        private const string SetColorMessage = "RGBLED.SetColor(LEDIndex: {0}, rgb888Color: {1})";
        /// <summary>
        /// Mode commands address index 6 through LedSynchronizer rather than RGBLED.
        /// </summary>
        private const string GetModeMessage = "LedSynchronizer.GetMode(index: 6)";
        private const string SetModeMessage = "LedSynchronizer.SetMode(index: 6, mode: {0})";
        /// <summary>
        /// Argument for HMI.SetEnabled: EnableLedControl sends the disabled value "0", and
        /// DisableLedControl sends the enabled value "1".
        /// </summary>
        private const string StatusIndicatorMessage = "HMI.SetEnabled(enabled:{0})";
        private const string ModeValue = "mode";
        private const string StatusIndicatorEnabledValue = "1";
        private const string StatusIndicatorDisabledValue = "0";

        private readonly MowerNode _hmiNode;

        public LedP3(SendHelper sendHelper, MowerNode hmiNode) : base(sendHelper)
        {
            _hmiNode = hmiNode;
        }

        public async Task<bool> EnableLedControl()
        {
            var message = string.Format(StatusIndicatorMessage, StatusIndicatorDisabledValue);
            var result = await SendHelper.ExecFunction(message, _hmiNode);
            return !result.Failed;
        }

        public async Task<bool> DisableLedControl()
        {
            var result = await SendHelper.ExecFunction(string.Format(StatusIndicatorMessage, StatusIndicatorEnabledValue), _hmiNode);
            return !result.Failed;
        }

        /// <summary>
        /// Completes with 0 without contacting the device.
        /// </summary>
        public async Task<uint?> GetTopColor(bool cached = true)
        {
            await Task.FromResult(0);
            return 0;
        }

        public async Task<uint?> GetCenterColor(bool cached = true)
        {
            await Task.FromResult(0);
            return 0;
        }

        public async Task<uint?> GetBottomColor(bool cached = true)
        {
            await Task.FromResult(0);
            return 0;
        }

        /// <summary>
        /// Reports false without sending anything.
        /// </summary>
        public async Task<bool> SetTopColor(uint newColor)
        {
            return await Task.FromResult(false);
        }

        public async Task<bool> SetCenterColor(uint newColor)
        {
            return await Task.FromResult(false);
        }

        public async Task<bool> SetBottomColor(uint newColor)
        {
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Unlike LedP22, the colour is sent packed as one decimal number; for example, 0x12AB34
        /// goes out as "1223476".
        /// </summary>
        public async Task<bool> SetColor(uint newColor, uint index)
        {
            var message = string.Format(SetColorMessage, index, newColor);
            var result = await SendHelper.ExecFunction(message, _hmiNode);
            return !result.Failed;
        }

        /// <summary>
        /// A null reply passes through. Any byte outside 0–3 makes ConvertToLedMode throw.
        /// </summary>
        public async Task<LedMode?> GetMode(bool cached = true)
        {
            var ledMode = await SendHelper.Get<byte?>(GetModeMessage, ModeValue, _hmiNode);
            return ledMode == null ? null : ConvertToLedMode((byte) ledMode);
        }

        public async Task<bool> SetMode(LedMode ledMode)
        {
            byte ledByte = ConvertToByte(ledMode);
            var message = string.Format(SetModeMessage, ledByte);
            var result = await SendHelper.ExecFunction(message, _hmiNode);
            return !result.Failed;
        }

        /// <summary>
        /// Keep in step with ConvertToLedMode: Off 0, On 1, Flashing 2, Pulsing 3. Other values
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        private byte ConvertToByte(LedMode ledMode)
        {
            switch (ledMode)
            {
                case LedMode.Off:
                    return 0;
                case LedMode.On:
                    return 1;
                case LedMode.Flashing:
                    return 2;
                case LedMode.Pulsing:
                    return 3;
                default:
                    throw new ArgumentOutOfRangeException(nameof(ledMode), ledMode, null);
            }
        }

        private LedMode ConvertToLedMode(byte ledModeByte)
        {
            switch (ledModeByte)
            {
                case 0:
                    return LedMode.Off;
                case 1:
                    return LedMode.On;
                case 2:
                    return LedMode.Flashing;
                case 3:
                    return LedMode.Pulsing;
                default:
                    throw new ArgumentOutOfRangeException(nameof(ledModeByte), ledModeByte, null);
            }
        }
    }
}
