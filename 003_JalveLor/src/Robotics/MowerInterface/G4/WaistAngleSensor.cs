/*
 * Reads the waist angle sensor and its underlying 3D magnetic sensor on port 0 of one node, and
 * triggers and reports that sensor's calibration. The angle arrives as a short in tenths of a
 * degree and is scaled to degrees. The raw flux reading returns whichever of the Bx, By and Bz
 * fields the reply carried. ComponentInfo describes the magnetic component on the same node.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.G4.Components;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class WaistAngleSensor : NoCacheComponentBase, IWaistAngleSensor
    {
        private const string GetAngleMessage = "AngleSensorRaw.GetAngle(portId: 0)";
        private const string GetCurrentFluxMessage = "Magnetic3dSensor.GetCurrentFlux(portIndex:0)";
        private const string IsCalibratedMessage = "AngleSensorRaw.IsCalibrated(portId:0)";
        private const string IsCalibratingMessage = "AngleSensorRaw.IsCalibrating(portId:0)";
        private const string CalibrateMessage = "AngleSensorRaw.Calibrate(portId:0)";

        private const string Angle10Value = "angle10";
        private const string IsCalibratedValue = "isCalibrated";
        private const string IsCalibratingValue = "isCalibrating";
        private const string BxValue = "Bx";
        private const string ByValue = "By";
        private const string BzValue = "Bz";

        private readonly MowerNode _mowerNode;

        public WaistAngleSensor(SendHelper sendHelper, MowerNode mowerNode)
            : base(sendHelper)
        {
            _mowerNode = mowerNode;
            ComponentInfo = new MagneticComponent(mowerNode, sendHelper);
        }

        public IComponentInfo ComponentInfo { get; }

        public async Task<float?> GetAngle(bool cached = true)
        {
            var angle10 = await SendHelper.Get<short?>(GetAngleMessage, Angle10Value, _mowerNode);

            if (angle10 == null)
            {
                return null;
            }

            // The reply is in tenths of a degree, so 455 becomes 45.5.
            return angle10 / 10f;
        }

        public async Task<Magnetic3DData> GetRawSensorData()
        {
            // All three axes start as null. A failed call therefore returns an all-null result
            // rather than throwing, and any axis missing from a successful reply stays null.
            var magneticFlux = new Magnetic3DData() {Bx = null, By = null, Bz = null};
            var magneticResponse = await SendHelper.ExecFunction(GetCurrentFluxMessage, _mowerNode);
            if (!magneticResponse.Failed)
            {
                if (magneticResponse.TryGetValue(BxValue, out var responseProperty))
                {
                    // Convert.ToInt16 throws OverflowException if a reply value falls outside the
                    // short range, and that exception propagates out of this method.
                    magneticFlux.Bx = Convert.ToInt16(responseProperty.Value);
                }

                if (magneticResponse.TryGetValue(ByValue, out responseProperty))
                {
                    magneticFlux.By = Convert.ToInt16(responseProperty.Value);
                }

                if (magneticResponse.TryGetValue(BzValue, out responseProperty))
                {
                    magneticFlux.Bz = Convert.ToInt16(responseProperty.Value);
                }
            }

            return magneticFlux;
        }

        public async Task<bool?> GetIsCalibrated(bool cached = true)
        {
            return await SendHelper.Get<bool?>(IsCalibratedMessage, IsCalibratedValue, _mowerNode);
        }

        public async Task<bool?> GetIsCalibrating(bool cached = true)
        {
            return await SendHelper.Get<bool?>(IsCalibratingMessage, IsCalibratingValue, _mowerNode);
        }

        public async Task<bool> Calibrate(bool cached = true)
        {
            // Success means only that the calibrate command's reply did not fail. GetIsCalibrating
            // and GetIsCalibrated read the sensor's own calibration flags.
            var message = await SendHelper.ExecFunction(CalibrateMessage, _mowerNode, 500);
            return !message.Failed;
        }
    }
}
