/*
 * Reads a collision sensor's collided, calibrated and calibrating flags as nullable booleans and
 * starts calibration; readiness comes from IComponentReady.
 */
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface
{
    public interface ICollisionSensor : IComponentReady
    {
        public Task<bool?> GetIsCollided(bool cached = true);
        public Task<bool?> GetIsCalibrated(bool cached = true);
        public Task<bool?> GetIsCalibrating(bool cached = true);
        public Task<bool> Calibrate(bool cached = true);
    }
}
