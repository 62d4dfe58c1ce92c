/*
 * Reads a magnetic lift sensor's state and runs its calibration through the inherited SendHelper,
 * all on one node. The lifted flag comes from a shared status message whose reply holds one field
 * per sensor position, and GetLiftedValue picks the field for this instance's position. The
 * calibration queries and the calibrate command use SensorIndex as the port id.
 */
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.G4.Components;
namespace JalveLor.Robotics.MowerInterface.G4
{
    public class LiftSensor : NoCacheComponentBase, ILiftSensor
    {
        /// <summary>
        /// Protected so that derived classes, including overrides of GetIsLifted, can send to the
        /// same node.
        /// </summary>
        protected readonly MowerNode MowerNode;
        /// <summary>
        /// Public so that other code can issue the same status request. The reply is read per
        /// position, not per index.
        /// </summary>
        public const string LiftSensorIsLiftedMessage = "LiftSensor.GetSensorStatus()";
        private const string IsCalibratedMessage = "LiftSensorRaw.IsCalibrated(portId:{0})";
        private const string IsCalibratingMessage = "LiftSensorRaw.IsCalibrating(portId:{0})";
        private const string CalibrateMessage = "LiftSensorRaw.Calibrate(portId:{0})";
        private const string IsCalibratedValue = "isCalibrated";
        private const string IsCalibratingValue = "isCalibrating";

        private readonly MagneticSensorPosition _sensorPosition;

        public LiftSensor(SendHelper sendHelper, MowerNode mowerNode, MagneticSensorPosition sensorPosition, byte sensorIndex) : base(sendHelper)
        {
            MowerNode = mowerNode;
            SensorIndex = sensorIndex;
            _sensorPosition = sensorPosition;
            ComponentInfo = new MagneticComponent(mowerNode, sendHelper);
        }

        public IComponentInfo ComponentInfo { get; }
        public byte SensorIndex { get; }

        /// <summary>
        /// Maps a position to its reply field name, for example FrontLeft to "frontLeft". Any
        /// position without a case throws ArgumentOutOfRangeException.
        /// </summary>
        public static string GetLiftedValue(MagneticSensorPosition sensorPosition)
        {
            switch (sensorPosition)
            {
                case MagneticSensorPosition.Left:
                    return "left";
                case MagneticSensorPosition.Front:
                    return "front";
                case MagneticSensorPosition.Right:
                    return "right";
                case MagneticSensorPosition.Center:
                    return "center";
                case MagneticSensorPosition.FrontLeft:
                    return "frontLeft";
                case MagneticSensorPosition.FrontRight:
                    return "frontRight";
                case MagneticSensorPosition.FrontCenter:
                    return "frontCenter";
                case MagneticSensorPosition.RearLeft:
                    return "rearLeft";
                case MagneticSensorPosition.RearRight:
                    return "rearRight";
                case MagneticSensorPosition.RearCenter:
                    return "rearCenter";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Virtual. The base version reads the field for _sensorPosition from the
        /// LiftSensorIsLiftedMessage reply and passes a null result straight through.
        /// </summary>
        public virtual async Task<bool?> GetIsLifted(bool cached = true)
        {
            return await SendHelper.Get<bool?>(LiftSensorIsLiftedMessage, GetLiftedValue(_sensorPosition), MowerNode);
        }

        public async Task<bool?> GetIsCalibrated(bool cached = true)
        {
            return await SendHelper.Get<bool?>(string.Format(IsCalibratedMessage, SensorIndex), IsCalibratedValue, MowerNode);
        }

        public async Task<bool?> GetIsCalibrating(bool cached = true)
        {
            return await SendHelper.Get<bool?>(string.Format(IsCalibratingMessage, SensorIndex), IsCalibratingValue, MowerNode);
        }

        public async Task<bool> Calibrate(bool cached = true)
        {
            // Passes 500 as the third ExecFunction argument. True means only that the command
            // reported no failure; the calibration state is read separately through
            // GetIsCalibrating and GetIsCalibrated.
            var result = await SendHelper.ExecFunction(string.Format(CalibrateMessage, SensorIndex), MowerNode, 500);
            return !result.Failed;
        }
    }
}
