/*
 * Controls LEDs through the HMI node. EnableLedControl and DisableLedControl toggle
 * HMI.SetEnabled, SetColor splits a packed RGB888 value into separate red, green and blue
 * arguments, and the mode calls address LED index 6. The top, centre and bottom colour methods
 * never contact the device: the getters report 0 and the setters report false. There is no
 * installer-node fallback, so every command goes to the one HMI node passed to the constructor.
 */
using JalveLor.Robotics.MowerInterface.Enumerations;
namespace JalveLor.Robotics.MowerInterface.G4
{
    public class LedP22 : NoCacheComponentBase, ILed
    {
        private readonly MowerNode _hmiNode;
        // Used to set the color of each LED
        private const string SetColorMessage = "Led.SetColor(index: {0}, red: {1}, green: {2}, blue: {3})";
        // Used to get the LED mode
        private const string GetModeMessage = "Led.GetMode(index: 6)";
        // Used to set the LED mode
        private const string SetModeMessage = "Led.SetMode(index: 6, mode: {0})";
        // Used to control HMI LED test mode
        private const string SetHmiTestEnabledMessage = "HMI.SetEnabled(enabled:{0})";
        private const string ModeValue = "mode";
        /// <summary>
        /// EnableLedControl sends "0" (LedTestOnValue) and DisableLedControl sends "1"
        /// (LedTestOffValue) as the enabled argument.
        /// </summary>
        private const string LedTestOffValue = "1";
        private const string LedTestOnValue = "0";

        public LedP22(SendHelper sendHelper, MowerNode hmiNode) : base(sendHelper)
        {
            _hmiNode = hmiNode;
        }

        public async Task<bool> EnableLedControl()
        {
            var message = string.Format(SetHmiTestEnabledMessage, LedTestOnValue);
            var result = await SendHelper.ExecFunction(message, _hmiNode);
            return !result.Failed;
        }

        public async Task<bool> DisableLedControl()
        {
            var message = string.Format(SetHmiTestEnabledMessage, LedTestOffValue);
            var result = await SendHelper.ExecFunction(message, _hmiNode);
            return !result.Failed;
        }

        /// <summary>
        /// Returns 0 at once; the awaited completed task does not touch the device, so this 0 says
        /// nothing about the LED.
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
        /// Reports false without sending anything; colour writes go through SetColor.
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
        /// Each channel is shifted down and masked to 8 bits, and bits above 23 are dropped. For
        /// 0x12AB34, red = 0x12 (18), green = 0xAB (171) and blue = 0x34 (52), each written in
        /// decimal.
        /// </summary>
        public async Task<bool> SetColor(uint newRgb888Color, uint index)
        {
            var red = (newRgb888Color >> 16) & 0xFF;
            var green = (newRgb888Color >> 8) & 0xFF;
            var blue = newRgb888Color & 0xFF;
            var message = string.Format(SetColorMessage, index, red, green, blue);
            var result = await SendHelper.ExecFunction(message, _hmiNode);
            return !result.Failed;
        }

        /// <summary>
        /// Reads the mode of LED index 6. A null reply passes through; bytes outside 0–3 throw.
        /// </summary>
        public async Task<LedMode?> GetMode(bool cached = true)
        {
            var ledMode = await SendHelper.Get<byte?>(GetModeMessage, ModeValue, _hmiNode);
            return ledMode == null ? null : ConvertToLedMode((byte) ledMode);
        }

        public async Task<bool> SetMode(LedMode ledMode)
        {
            var ledByte = ConvertToByte(ledMode);
            var message = string.Format(SetModeMessage, ledByte);
            var result = await SendHelper.ExecFunction(message, _hmiNode);
            return !result.Failed;
        }

        /// <summary>
        /// Static switch expressions using the same 0–3 table as the other variants. Both
        /// directions throw ArgumentOutOfRangeException outside that table.
        /// </summary>
        private static byte ConvertToByte(LedMode ledMode)
        {
            return ledMode switch
            {
                LedMode.Off => 0,
                LedMode.On => 1,
                LedMode.Flashing => 2,
                LedMode.Pulsing => 3,
                _ => throw new ArgumentOutOfRangeException(nameof(ledMode), ledMode, null)
            };
        }

        private static LedMode ConvertToLedMode(byte ledModeByte)
        {
            return ledModeByte switch
            {
                0 => LedMode.Off,
                1 => LedMode.On,
                2 => LedMode.Flashing,
                3 => LedMode.Pulsing,
                _ => throw new ArgumentOutOfRangeException(nameof(ledModeByte), ledModeByte, null)
            };
        }
    }
}
