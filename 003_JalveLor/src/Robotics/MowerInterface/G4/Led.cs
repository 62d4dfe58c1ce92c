/*
 * Drives a device's three RGB LEDs and their shared mode by formatting text commands and sending
 * them through the inherited SendHelper. The top, centre and bottom colour reads and writes, and
 * EnableLedControl, go to the main node first and retry once on the installer node when that
 * attempt fails. SetColor, DisableLedControl and both mode calls use only the main node. Mode
 * values travel as bytes 0 to 3 and are translated by the two private converters, which throw for
 * anything outside that range.
 */
using JalveLor.Robotics.MowerInterface.Enumerations;
namespace JalveLor.Robotics.MowerInterface.G4
{
    public class Led : NoCacheComponentBase, ILed
    {
        /// <summary>
        /// Placeholders are filled by string.Format: {0} takes one of the LED0–LED2 names below, or
        /// a raw index in SetColor.
        /// </summary>
        private const string GetColorMessage = "RGBLED.GetColor(LEDindex: {0})";
        private const string SetColorMessage = "RGBLED.SetColor(LEDIndex: {0}, rgb888Color: {1})";
        private const string GetModeMessage = "RGBLED.GetMode()";
        private const string SetModeMessage = "RGBLED.SetMode(mode: {0})";
        private const string StatusIndicatorMessage = "StatusIndicator.SetEnable(enabled:{0})";
        /// <summary>
        /// Key that names the colour field in a GetColor reply.
        /// </summary>
        private const string ColorValue = "rgb888Color";
        private const string ModeValue = "mode";
        /// <summary>
        /// LED names substituted into the colour messages: LED0 for top, LED1 for centre, LED2 for
        /// bottom.
        /// </summary>
        private const string TopEnumValue = "LED0";
        private const string CenterEnumValue = "LED1";
        private const string BottomEnumValue = "LED2";
        /// <summary>
        /// Arguments for StatusIndicator.SetEnable: "1" enables the indicator and "0" disables it.
        /// </summary>
        private const string StatusIndicatorEnabledValue = "1";
        private const string StatusIndicatorDisabledValue = "0";

        private readonly MowerNode _mainNode;
        /// <summary>
        /// Fallback node; only the methods that retry on failure send to it.
        /// </summary>
        private readonly MowerNode _mainInstallerNode;

        public Led(SendHelper sendHelper, MowerNode mainNode, MowerNode mainInstallerNode) : base(sendHelper)
        {
            _mainNode = mainNode;
            _mainInstallerNode = mainInstallerNode;
        }

        /// <summary>
        /// Sends the disabled value "0" to the status indicator. If the main node reports failure,
        /// the identical message goes to the installer node, and the outcome of that second attempt
        /// is returned.
        /// </summary>
        public async Task<bool> EnableLedControl()
        {
            var message = string.Format(StatusIndicatorMessage, StatusIndicatorDisabledValue);
            var result = await SendHelper.ExecFunction(message, _mainNode);
            if (result.Failed)
            {
                result = await SendHelper.ExecFunction(message, _mainInstallerNode);
            }
            return !result.Failed;
        }

        /// <summary>
        /// Sends the enabled value "1" to the status indicator on the main node only, with no
        /// retry.
        /// </summary>
        public async Task<bool> DisableLedControl()
        {
            var result = await SendHelper.ExecFunction(string.Format(StatusIndicatorMessage, StatusIndicatorEnabledValue), _mainNode);
            return !result.Failed;
        }

        /// <summary>
        /// A null colour from the main node leads to one more read from the installer node, so null
        /// comes back only when both give null. The value is the packed colour as read, not split
        /// into channels.
        /// </summary>
        public async Task<uint?> GetTopColor(bool cached = true)
        {
            var message = string.Format(GetColorMessage, TopEnumValue);
            var color = await SendHelper.Get<uint?>(message, ColorValue, _mainNode);
            if (color == null)
            {
                color = await SendHelper.Get<uint?>(message, ColorValue, _mainInstallerNode);
            }
            return color;
        }

        public async Task<uint?> GetCenterColor(bool cached = true)
        {
            var message = string.Format(GetColorMessage, CenterEnumValue);
            var color = await SendHelper.Get<uint?>(message, ColorValue, _mainNode);
            if (color == null)
            {
                color = await SendHelper.Get<uint?>(message, ColorValue, _mainInstallerNode);
            }
            return color;
        }

        public async Task<uint?> GetBottomColor(bool cached = true)
        {
            var message = string.Format(GetColorMessage, BottomEnumValue);
            var color = await SendHelper.Get<uint?>(message, ColorValue, _mainNode);
            if (color == null)
            {
                color = await SendHelper.Get<uint?>(message, ColorValue, _mainInstallerNode);
            }
            return color;
        }

        public async Task<bool> SetTopColor(uint newColor)
        {
            // string.Format writes newColor in decimal, so 0xFF0000 goes out as "16711680".
            var message = string.Format(SetColorMessage, TopEnumValue, newColor);
            var result = await SendHelper.ExecFunction(message, _mainNode);
            if (result.Failed)
            {
                result = await SendHelper.ExecFunction(message, _mainInstallerNode);
            }
            return !result.Failed;
        }

        public async Task<bool> SetCenterColor(uint newColor)
        {
            var message = string.Format(SetColorMessage, CenterEnumValue, newColor);
            var result = await SendHelper.ExecFunction(message, _mainNode);
            if (result.Failed)
            {
                result = await SendHelper.ExecFunction(message, _mainInstallerNode);
            }
            return !result.Failed;
        }

        public async Task<bool> SetBottomColor(uint newColor)
        {
            var message = string.Format(SetColorMessage, BottomEnumValue, newColor);
            var result = await SendHelper.ExecFunction(message, _mainNode);
            if (result.Failed)
            {
                result = await SendHelper.ExecFunction(message, _mainInstallerNode);
            }
            return !result.Failed;
        }
        /// <summary>
        /// Unlike the named setters, index is inserted as a plain number rather than an LED name,
        /// and there is no installer-node retry.
        /// </summary>
        public async Task<bool> SetColor(uint newColor, uint index)
        {
            var message = string.Format(SetColorMessage, index, newColor);
            var result = await SendHelper.ExecFunction(message, _mainNode);
            return !result.Failed;
        }

        /// <summary>
        /// A null reply stays null. A byte outside 0–3 makes ConvertToLedMode throw, so an unknown
        /// mode reaches the caller as an exception rather than null. For example, a reply of 2
        /// returns Flashing.
        /// </summary>
        public async Task<LedMode?> GetMode(bool cached = true)
        {
            var ledMode = await SendHelper.Get<byte?>(GetModeMessage, ModeValue, _mainNode);
            return ledMode == null ? null : ConvertToLedMode((byte) ledMode);
        }

        public async Task<bool> SetMode(LedMode ledMode)
        {
            byte ledByte = ConvertToByte(ledMode);
            var message = string.Format(SetModeMessage, ledByte);
            var result = await SendHelper.ExecFunction(message, _mainNode);
            return !result.Failed;
        }

        /// <summary>
        /// Must stay the exact inverse of ConvertToLedMode so that a mode written by SetMode reads
        /// back unchanged. Enum values outside the four cases throw ArgumentOutOfRangeException.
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
