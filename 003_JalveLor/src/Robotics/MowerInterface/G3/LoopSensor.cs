/*
 * Reads boundary-loop signal values for one loop sensor position and can switch that position on.
 * The constructor maps the sensor type to one real-time data message and one activation bit. Each
 * getter asks the base class's GetPropertyValue for a named value from that message, keyed on a
 * cache property of the same purpose. RenewCache fills all seven cache properties from a single
 * GetAll request. Raw signals pass through ConvertSensorValue before they are returned, and the
 * ready state depends only on whether the mower state reports a lock.
 */
using JalveLor.Cpms;
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G3
{
    public class LoopSensor : ComponentBase, ILoopSensor, IComponentReady
    {
        private readonly string? _loopSensorDataMessage;
        private readonly int _loopSensorBit;
        private readonly bool _initialized;
        private readonly Func<Task<MowerState>> _mowerStateFunc;

        public LoopSensor(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper,
            LoopSensorType loopSensorType, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, cacheEnabled,
            expiresAfter)
        {
            _mowerStateFunc = mowerStateFunc;
            // Types A to D each map to one message and its matching bit: A is front center, B rear
            // right, C rear left and D front right. Any other type, such as LoopSensorE or
            // LoopSensorF, gets no message and a bit of 0.
            switch (loopSensorType)
            {
                case LoopSensorType.LoopSensorA:
                    _loopSensorDataMessage = FrontCenterLoopMessage;
                    _loopSensorBit = FrontCenterLoopBit;
                    break;
                case LoopSensorType.LoopSensorB:
                    _loopSensorDataMessage = RearRightLoopMessage;
                    _loopSensorBit = RearRightLoopBit;
                    break;
                case LoopSensorType.LoopSensorC:
                    _loopSensorDataMessage = RearLeftLoopMessage;
                    _loopSensorBit = RearLeftLoopBit;
                    break;
                case LoopSensorType.LoopSensorD:
                    _loopSensorDataMessage = FrontRightLoopMessage;
                    _loopSensorBit = FrontRightLoopBit;
                    break;
                default:
                    _loopSensorDataMessage = null;
                    _loopSensorBit = 0;
                    break;
            }

            // Every getter checks this flag first and returns 0 rather than null for a sensor
            // without a message, so an unmapped sensor reads as a zero signal.
            _initialized = _loopSensorDataMessage != null;
        }

        private const string FrontCenterLoopMessage = "RealTimeData.GetFrontCenterLoopSensorData()";
        private const string FrontRightLoopMessage = "RealTimeData.GetFrontRightLoopSensorData()";
        private const string RearLeftLoopMessage = "RealTimeData.GetRearLeftLoopSensorData()";
        private const string RearRightLoopMessage = "RealTimeData.GetRearRightLoopSensorData()";
        private const string ActivateLoopSensorsMessage = "HardwareControl.ActivateLoopSensors(loopSensors:{0})";

        private const string SignalQualityValue = "signalquality";
        private const string A0SignalValue = "a0signal";
        private const string FSignalValue = "fsignal";
        private const string NSignalValue = "nsignal";
        private const string G1SignalValue = "guide1signal";
        private const string G2SignalValue = "guide2signal";
        private const string G3SignalValue = "guide3signal";

        /// <summary>
        /// These are single-bit masks, one per position, inserted as the loopSensors argument of
        /// the activation message.
        /// </summary>
        private const int FrontCenterLoopBit = 1 << 0;
        private const int FrontRightLoopBit = 1 << 1;
        private const int RearLeftLoopBit = 1 << 2;
        private const int RearRightLoopBit = 1 << 3;

        /// <summary>
        /// RenewLoopSensorCache stores SignalQuality as a byte and the signals as ints. The
        /// getters' casts unbox the returned object, so these stored types and the casts must
        /// match.
        /// </summary>
        [CacheInclude] protected byte? SignalQuality { get; set; }
        [CacheInclude] protected int? A0Signal { get; set; }
        [CacheInclude] protected int? NSignal { get; set; }
        [CacheInclude] protected int? FSignal { get; set; }
        [CacheInclude] protected int? G1Signal { get; set; }
        [CacheInclude] protected int? G2Signal { get; set; }
        [CacheInclude] protected int? G3Signal { get; set; }

        public async Task<byte?> GetSignalQuality(bool cached = true)
        {
            if (!_initialized) return 0;

            return (byte?)await GetPropertyValue(nameof(SignalQuality), _loopSensorDataMessage!, SignalQualityValue,
                null, cached);
        }

        public async Task<short?> GetA0Signal(bool cached = true)
        {
            if (!_initialized) return 0;

            // The raw int is scaled by ConvertSensorValue. The other signal getters below follow
            // the same steps with their own key and cache property.
            var value =
                (int?)await GetPropertyValue(nameof(A0Signal), _loopSensorDataMessage!, A0SignalValue, null, cached);
            return ConvertSensorValue(value);
        }

        public async Task<short?> GetNSignal(bool cached = true)
        {
            if (!_initialized) return 0;

            var value = (int?)await GetPropertyValue(nameof(NSignal), _loopSensorDataMessage!, NSignalValue, null,
                cached);
            return ConvertSensorValue(value);
        }

        public async Task<short?> GetFSignal(bool cached = true)
        {
            if (!_initialized) return 0;

            var value = (int?)await GetPropertyValue(nameof(FSignal), _loopSensorDataMessage!, FSignalValue, null,
                cached);
            return ConvertSensorValue(value);
        }

        public async Task<short?> GetG1Signal(bool cached = true)
        {
            if (!_initialized) return 0;

            var value = (int?)await GetPropertyValue(nameof(G1Signal), _loopSensorDataMessage!, G1SignalValue, null,
                cached);
            return ConvertSensorValue(value);
        }

        public async Task<short?> GetG2Signal(bool cached = true)
        {
            if (!_initialized) return 0;

            var value = (int?)await GetPropertyValue(nameof(G2Signal), _loopSensorDataMessage!, G2SignalValue, null,
                cached);
            return ConvertSensorValue(value);
        }

        public async Task<short?> GetG3Signal(bool cached = true)
        {
            if (!_initialized) return 0;

            var value = (int?)await GetPropertyValue(nameof(G3Signal), _loopSensorDataMessage!, G3SignalValue, null,
                cached);
            return ConvertSensorValue(value);
        }

        public async Task<bool> Activate()
        {
            // The mask is formatted in decimal, so LoopSensorB sends loopSensors:8, LoopSensorC
            // sends loopSensors:4 and an unmapped type sends 0.
            var message = string.Format(ActivateLoopSensorsMessage, _loopSensorBit);
            var response = await SendHelper.ExecFunction(message);
            // Success means only that the response is not flagged as failed.
            return !response.Failed;
        }

        public override async Task RenewCache()
        {
            await RenewLoopSensorCache();
        }

        public async Task<ReadyState> GetReadyState()
        {
            var state = await _mowerStateFunc();

            // Starts from Available and ORs in Locked when the mower is locked, so a locked mower
            // reports both flags at once.
            var readyState = ReadyState.Available;

            if (state.Locked)
                readyState |= ReadyState.Locked;

            return readyState;
        }

        private async Task RenewLoopSensorCache()
        {
            // One request returns every value for this sensor. Convert.ToByte throws if the signal
            // quality lies outside 0 to 255, and each missing key resets its property to null.
            var data = await SendHelper.GetAll(_loopSensorDataMessage!);
            if (data.TryGetValue(SignalQualityValue, out var signalQuality))
                SignalQuality = Convert.ToByte(signalQuality.Value);
            else
                SignalQuality = null;

            if (data.TryGetValue(A0SignalValue, out var a0Signal))
                A0Signal = Convert.ToInt32(a0Signal.Value);
            else
                A0Signal = null;

            if (data.TryGetValue(FSignalValue, out var fSignal))
                FSignal = Convert.ToInt32(fSignal.Value);
            else
                FSignal = null;

            if (data.TryGetValue(NSignalValue, out var nSignal))
                NSignal = Convert.ToInt32(nSignal.Value);
            else
                NSignal = null;

            if (data.TryGetValue(G1SignalValue, out var g1Signal))
                G1Signal = Convert.ToInt32(g1Signal.Value);
            else
                G1Signal = null;

            if (data.TryGetValue(G2SignalValue, out var g2Signal))
                G2Signal = Convert.ToInt32(g2Signal.Value);
            else
                G2Signal = null;

            if (data.TryGetValue(G3SignalValue, out var g3Signal))
                G3Signal = Convert.ToInt32(g3Signal.Value);
            else
                G3Signal = null;
        }

        /// <summary>
        /// Maps a raw reading into a signed range, then divides it by 100 and rounds. A null
        /// reading stays null.
        /// </summary>
        private short? ConvertSensorValue(int? value)
        {
            if (value == null) return null;

            // Values above 32767 are treated as negative. For example, 65435 becomes 65435 - 65535
            // = -100.
            if (value > short.MaxValue)
                value -= ushort.MaxValue;
            
            // Math.Round uses round-half-to-even by default, so -100 gives -1, 250 gives 2 and 350
            // gives 4.
            return (short)Math.Round((double)value.Value / 100.0);
        }
    }
}
