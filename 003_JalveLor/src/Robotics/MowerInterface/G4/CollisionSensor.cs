/*
 * Reads one collision sensor's collided and calibration state from a mower node and starts its
 * calibration. Collision status comes from a single shared status command whose reply has one
 * field per sensor position, so the position chosen at construction decides which field is read.
 * Calibration commands instead address the sensor by its index as portId. The sensor always
 * reports itself ready, and its ComponentInfo is a MagneticComponent built from the same node and
 * helper.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Exceptions;
using JalveLor.Robotics.MowerInterface.G4.Components;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class CollisionSensor : NoCacheComponentBase, ICollisionSensor, IComponentReady
    {
        public const string CollisionMessage = "Collision.GetSensorStatus()";
        private const string CalibrateMessage = "CollisionRaw.Calibrate(portId:{0})";
        private const string IsCalibratedMessage = "CollisionRaw.IsCalibrated(portId:{0})";
        private const string IsCalibratingMessage = "CollisionRaw.IsCalibrating(portId:{0})";
        
        private const string IsCalibratedValue = "isCalibrated";
        private const string IsCalibratingValue = "isCalibrating";

        /// <summary>
        /// Protected so that derived sensors overriding the virtual GetIsCollided can address the
        /// same node.
        /// </summary>
        protected readonly MowerNode MowerNode;
        private readonly MagneticSensorPosition _sensorPosition;


        public CollisionSensor(
            SendHelper sendHelper,
            MowerNode mowerNode,
            MagneticSensorPosition sensorPosition,
            byte sensorIndex)
            : base(sendHelper)
        {
            MowerNode = mowerNode;
            SensorIndex = sensorIndex;
            _sensorPosition = sensorPosition;

            ComponentInfo = new MagneticComponent(mowerNode, sendHelper);
        }

        public IComponentInfo ComponentInfo { get; }

        public byte SensorIndex { get; }

        /// <summary>
        /// Every sensor sends the same status command and differs only in the reply field it reads,
        /// e.g. a FrontLeft sensor reads frontLeft.
        /// </summary>
        public virtual async Task<bool?> GetIsCollided(bool cached = true)
        {
            return await SendHelper.Get<bool?>(
                CollisionMessage,
                GetCollisionValue(),
                MowerNode);
        }

        public async Task<bool?> GetIsCalibrated(bool cached = true)
        {
            return await SendHelper.Get<bool?>(
              string.Format(IsCalibratedMessage, SensorIndex),
              IsCalibratedValue,
              MowerNode);
        }

        public async Task<bool?> GetIsCalibrating(bool cached = true)
        {
            return await SendHelper.Get<bool?>(
             string.Format(IsCalibratingMessage, SensorIndex),
             IsCalibratingValue,
             MowerNode,
             cached);
        }

        public async Task<bool> Calibrate(bool cached = true)
        {
            // Success means the reply is not marked Failed. It does not wait for calibration to
            // finish; GetIsCalibrating reports whether calibration is still running.
            return !(await SendHelper.ExecFunction(string.Format(CalibrateMessage,
                SensorIndex), MowerNode, 500)).Failed;
        }

        public Task<ReadyState> GetReadyState()
        {
            // Always Available, without contacting the node.
            return Task.FromResult(ReadyState.Available);
        }

        /// <summary>
        /// Maps the position to its reply field name. A position without a case throws
        /// ArgumentOutOfRangeException when a collision read is attempted, not when the sensor is
        /// constructed.
        /// </summary>
        private string GetCollisionValue()
        {
            switch (_sensorPosition)
            {
                case MagneticSensorPosition.Left: return "left";
                case MagneticSensorPosition.Right: return "right";
                case MagneticSensorPosition.Center: return "center";
                case MagneticSensorPosition.FrontLeft: return "frontLeft";
                case MagneticSensorPosition.FrontRight: return "frontRight";
                case MagneticSensorPosition.FrontCenter: return "frontCenter";
                case MagneticSensorPosition.RearLeft: return "rearLeft";
                case MagneticSensorPosition.RearRight: return "rearRight";
                case MagneticSensorPosition.RearCenter: return "rearCenter";
                default: throw new ArgumentOutOfRangeException();
            }
        }
    }
}
