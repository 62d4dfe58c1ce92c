/*
 * Left and right measured speed and current as short?, cached by default; SetSpeed takes a signed
 * byte power.
 */
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public interface IWheelMotorBrush : IComponentReady
    {
        Task<short?> GetMeasuredSpeedRight(bool cached = true);
        Task<short?> GetMeasuredSpeedLeft(bool cached = true);

        Task<short?> GetCurrentLeft(bool cached = true);
        Task<short?> GetCurrentRight(bool cached = true);

        Task<bool> SetSpeed(sbyte power);

        Task<bool> SetRunning(bool running);
    }
}
