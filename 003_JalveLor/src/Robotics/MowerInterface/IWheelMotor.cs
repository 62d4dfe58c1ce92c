/*
 * Per-side speed, current and power readings, nullable and cached by default, plus setting power,
 * starting and stopping one or both motors, and initialisation. Power is an sbyte, so it spans
 * -128 to 127.
 */
using System.Threading;
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface
{
    public interface IWheelMotor : IComponentReady
    {
        Task<short?> GetWheelMotorSpeedLeft(bool cached = true);
        Task<short?> GetWheelMotorSpeedRight(bool cached = true);
        Task<short?> GetWheelMotorCurrentLeft(bool cached = true);
        Task<short?> GetWheelMotorCurrentRight(bool cached = true);
        Task<sbyte?> GetWheelMotorPowerLeft(bool cached = true);
        Task<sbyte?> GetWheelMotorPowerRight(bool cached = true);

        Task<bool> SetWheelMotorsPower(sbyte power);

        /// <summary>
        /// Start methods take a CancellationToken, while the stop methods take none.
        /// </summary>
        Task<bool> StartWheelMotors(sbyte power, CancellationToken cancellationToken);
        
        Task<bool> StartRightWheelMotor(sbyte power, CancellationToken cancellationToken);
        Task<bool> StartLeftWheelMotor(sbyte power, CancellationToken cancellationToken);

        /// <summary>
        /// Combines a power with a float angle and returns a plain Task, with no success flag.
        /// </summary>
        Task RunWheelMotor(sbyte power, float angle);

        Task<bool> StopWheelMotors();
        Task<bool> StopRightWheelMotors();
        Task<bool> StopLeftWheelMotors();

        Task InitializeWheelMotors();

        Task<int?> GetWheelMotorType();
    }
}
