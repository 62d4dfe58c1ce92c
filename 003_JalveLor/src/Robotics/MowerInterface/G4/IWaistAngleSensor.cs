/*
 * Reads angle as float?, raw Magnetic3DData and calibration status, cached by default; Calibrate
 * returns success as bool.
 */
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public interface IWaistAngleSensor
    {
        Task<float?> GetAngle(bool cached = true);

        Task<Magnetic3DData> GetRawSensorData();

        Task<bool?> GetIsCalibrated(bool cached = true);

        Task<bool?> GetIsCalibrating(bool cached = true);
        
        Task<bool> Calibrate(bool cached = true);
    }
}
