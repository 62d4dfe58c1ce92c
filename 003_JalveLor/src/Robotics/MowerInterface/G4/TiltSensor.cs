/*
 * Reads orientation from the IMU at index 0 on one mower node and starts and waits on its
 * calibration, all through SendHelper. Roll, pitch and yaw send the same orientation request and
 * differ only in which reply field they read. Each reply is a short in tenths of a degree, which
 * ConvertToDegrees scales to degrees. GetIsUpsideDown builds on GetRoll, and WaitForCalibration
 * polls the IMU's reliability flag until it reads true.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class TiltSensor : NoCacheComponentBase, ITiltSensor
    {
        private const string AngleMessage = "Imu.GetOrientation(index: 0)";
        private const string CalibrationMessage = "Imu.Calibrate(index:0)";
        private const string CalibratingMessage = "Imu.IsReliable(index:0)";
        private const string RollValue = "roll";
        private const string PitchValue = "pitch";
        private const string YawValue = "yaw";
        private const string CalibratingValue = "isReliable";

        private readonly MowerNode _mowerNode;

        public TiltSensor(SendHelper sendHelper, MowerNode mowerNode)
            : base(sendHelper)
        {
            _mowerNode = mowerNode;
        }

        public async Task<float?> GetRoll(bool cached = true)
        {
            var degrees10 = await SendHelper.Get<short?>(AngleMessage, RollValue, _mowerNode);

            return ConvertToDegrees(degrees10);
        }

        public async Task<float?> GetPitch(bool cached = true)
        {
            var degrees10 = await SendHelper.Get<short?>(AngleMessage, PitchValue, _mowerNode);

            return ConvertToDegrees(degrees10);
        }

        public async Task<bool?> GetIsUpsideDown(bool cached = true)
        {
            var degrees10 = await GetRoll();

            // Roll is already in degrees here, despite the variable name. A magnitude of 60 or
            // more in either direction counts as upside down, so a raw -650 gives -65.0 and true,
            // while 599 gives 59.9 and false. A missing roll gives null.
            return degrees10 != null ? Math.Abs(degrees10.Value) >= 60f : null;
        }

        public async Task<float?> GetYaw(bool cached = true)
        {
            var degrees10 = await SendHelper.Get<short?>(AngleMessage, YawValue, _mowerNode);

            return ConvertToDegrees(degrees10);
        }

        public async Task<bool> Calibrate()
        {
            var message = await SendHelper.ExecFunction(CalibrationMessage, _mowerNode);
            return !message.Failed;
        }

        public async Task WaitForCalibration(uint timeoutMs = 5000, CancellationToken token = default)
        {
            var startTime = DateTime.Now;
            // Polls every 200 ms until the flag reads true, the timeout passes or the token is
            // cancelled. It returns the same way in each case, so a caller cannot tell a reliable
            // IMU from a timeout. If cancellation happens during the delay, Task.Delay throws
            // instead of returning.
            while ((DateTime.Now - startTime).TotalMilliseconds < timeoutMs && !token.IsCancellationRequested)
            {
                var message = await SendHelper.Get<bool?>(CalibratingMessage, CalibratingValue, _mowerNode);
                if (message == true)
                {
                    return;
                }

                await Task.Delay(200, token);
            }
        }

        private float? ConvertToDegrees(short? degrees10)
        {
            if (!degrees10.HasValue)
            {
                return null;
            }

            // The reply is in tenths of a degree, so 123 becomes 12.3.
            return degrees10.Value / 10f;
        }
    }
}
