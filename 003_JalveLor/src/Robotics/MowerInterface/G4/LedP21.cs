/*
 * Implements the LED interface for a device that exposes a status indicator and a single LED mode,
 * with no per-LED colours. EnableLedControl and DisableLedControl send the same StatusIndicator
 * commands as the RGB variant, and only the enable call retries on the installer node. Mode reads
 * and writes target LED index 1 on the main node. Every colour getter and setter throws
 * NotSupportedException.
 */
using JalveLor.Robotics.MowerInterface.Enumerations;
namespace JalveLor.Robotics.MowerInterface.G4
{
    public class LedP21 : NoCacheComponentBase, ILed
    {
        /// <summary>
        /// The index 1 is fixed in the text, so every mode call addresses that one LED.
        /// </summary>
        private const string GetModeMessage = "Led.GetMode(index:1)";
        private const string SetModeMessage = "Led.SetMode(index: 1, mode: {0})";
        private const string StatusIndicatorMessage = "StatusIndicator.SetEnable(enabled:{0})";
        private const string ModeValue = "mode";
        private const string StatusIndicatorEnabledValue = "1";
        private const string StatusIndicatorDisabledValue = "0";

        private readonly MowerNode _mainNode;
        private readonly MowerNode _mainInstallerNode;

        public LedP21(SendHelper sendHelper, MowerNode mainNode, MowerNode mainInstallerNode) : base(sendHelper)
        {
            _mainNode = mainNode;
            _mainInstallerNode = mainInstallerNode;
        }

        /// <summary>
        /// Sends the disabled value "0". A failure on the main node is retried once on the
        /// installer node, and that second outcome is returned.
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
        /// Sends "1" to the main node only.
        /// </summary>
        public async Task<bool> DisableLedControl()
        {
            var result = await SendHelper.ExecFunction(string.Format(StatusIndicatorMessage, StatusIndicatorEnabledValue), _mainNode);
            return !result.Failed;
        }

        /// <summary>
        /// These methods are not async, so the NotSupportedException is thrown at the call itself
        /// rather than stored in a returned task.
        /// </summary>
        public Task<uint?> GetTopColor(bool cached = true)
        {
            throw new NotSupportedException();
        }

        public Task<uint?> GetCenterColor(bool cached = true)
        {
            throw new NotSupportedException();
        }

        public Task<uint?> GetBottomColor(bool cached = true)
        {
            throw new NotSupportedException();
        }

        public Task<bool> SetTopColor(uint newColor)
        {
            throw new NotSupportedException();
        }

        public Task<bool> SetCenterColor(uint newColor)
        {
            throw new NotSupportedException();
        }

        public Task<bool> SetBottomColor(uint newColor)
        {
            throw new NotSupportedException();
        }

        public Task<bool> SetColor(uint newColor, uint index)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A null reply passes through. Bytes outside 0–3 throw from ConvertToLedMode.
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
        /// Must mirror ConvertToLedMode: Off 0, On 1, Flashing 2, Pulsing 3. Any other enum value
        /// throws.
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
