/*
 * Reads loop-receiver signals for one sensor index on one node. Both request strings are built
 * once in the constructor from that index. The six signal getters share the same GetLoopSignals
 * message and differ only in which reply field they read; each raw value is divided by 100 and
 * rounded before it is returned. Readiness is not queried from the device: Activate and
 * GetReadyState complete at once with fixed answers.
 */
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.G4.Components;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class LoopSensor : NoCacheComponentBase, ILoopSensor, IComponentReady
    {
        private readonly MowerNode _mowerNode;
        /// <summary>
        /// {0} is the sensor index; these templates are formatted once in the constructor into the
        /// readonly fields below.
        /// </summary>
        public const string LoopSignalsMessage = "LoopReceiver.GetLoopSignals(index: {0})";
        public const string SignalQualityMessage = "LoopReceiver.GetSignalQuality(index: {0})";
        private const string SignalQualityValue = "signalQuality";
        private const string A0SignalValue = "loopSignalA";
        private const string NSignalValue = "loopSignalN";
        private const string FSignalValue = "loopSignalF";
        private const string G1SignalValue = "loopSignalG1";
        private const string G2SignalValue = "loopSignalG2";
        private const string G3SignalValue = "loopSignalG3";

        private readonly string _loopSensorsMessage;
        private readonly string _signalQualityMessage;

        /// <summary>
        /// cacheEnabled and expiresAfter are only handed to LoopComponent for ComponentInfo. The
        /// signal reads in this class call SendHelper.Get directly.
        /// </summary>
        public LoopSensor(SendHelper sendHelper, MowerNode mowerNode, int sensorIndex, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper)
        {
            _mowerNode = mowerNode;
            _loopSensorsMessage = string.Format(LoopSignalsMessage, sensorIndex);
            _signalQualityMessage = string.Format(SignalQualityMessage, sensorIndex);
            SensorIndex = sensorIndex;
            ComponentInfo = new LoopComponent(mowerNode, sendHelper, cacheEnabled, expiresAfter);
        }

        public IComponentInfo ComponentInfo { get; }
        public int SensorIndex { get; }

        /// <summary>
        /// Signal quality is returned as read, without the divide-by-100 scaling applied to the
        /// loop signals.
        /// </summary>
        public async Task<byte?> GetSignalQuality(bool cached = true)
        {
            return await SendHelper.Get<byte?>(_signalQualityMessage, SignalQualityValue, _mowerNode);
        }

        public async Task<short?> GetA0Signal(bool cached = true)
        {
            short? sensorValue = await SendHelper.Get<short?>(_loopSensorsMessage, A0SignalValue, _mowerNode);
            return ConvertSensorValue(sensorValue);
        }

        public async Task<short?> GetNSignal(bool cached = true)
        {
            short? sensorValue = await SendHelper.Get<short?>(_loopSensorsMessage, NSignalValue, _mowerNode);
            return ConvertSensorValue(sensorValue);
        }

        public async Task<short?> GetFSignal(bool cached = true)
        {
            short? sensorValue = await SendHelper.Get<short?>(_loopSensorsMessage, FSignalValue, _mowerNode);
            return ConvertSensorValue(sensorValue);
        }

        public async Task<short?> GetG1Signal(bool cached = true)
        {
            short? sensorValue = await SendHelper.Get<short?>(_loopSensorsMessage, G1SignalValue, _mowerNode);
            return ConvertSensorValue(sensorValue);
        }

        public async Task<short?> GetG2Signal(bool cached = true)
        {
            short? sensorValue = await SendHelper.Get<short?>(_loopSensorsMessage, G2SignalValue, _mowerNode);
            return ConvertSensorValue(sensorValue);
        }

        public async Task<short?> GetG3Signal(bool cached = true)
        {
            short? sensorValue = await SendHelper.Get<short?>(_loopSensorsMessage, G3SignalValue, _mowerNode);
            return ConvertSensorValue(sensorValue);
        }
        
        /// <summary>
        /// Reports success without sending anything.
        /// </summary>
        public Task<bool> Activate()
        {
            // Do nothing
            return Task.FromResult(true);
        }
        
        /// <summary>
        /// Reports Available whatever the device state.
        /// </summary>
        public Task<ReadyState> GetReadyState()
        {
            // Do nothing
            return Task.FromResult(ReadyState.Available);
        }

        /// <summary>
        /// Divides by 100 and rounds with Math.Round's default to-even mode: 1234 gives 12, 1250
        /// gives 12, 1350 gives 14 and -250 gives -2. Null stays null.
        /// </summary>
        private short? ConvertSensorValue(short? value)
        {
            if (value == null)
            {
                return null;
            }

            return (short)Math.Round((short)value / 100.0);
        }
    }
}
