using System.Collections.Generic;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface
{
    /// <summary>
    /// Cutting disk motor control and measurements; check the ready state before starting it.
    /// </summary>
    public interface ICuttingDiskMotor : IComponentReady
    {
        /// <summary>
        /// A null result means the speed could not be read.
        /// </summary>
        public Task<int?> GetMotorSpeed(bool cached = true);

        /// <summary>
        /// Get actual measured motor current in mA.
        /// </summary>
        public Task<short?> GetMotorCurrent(bool cached = true);

        /// <summary>
        /// True while a blade balance measurement is still in progress; read GetBladeBalanced only
        /// after it clears.
        /// </summary>
        public Task<bool?> GetBladeBalancedMeasurementPending(bool cached = true);

        /// <summary>
        /// Perform blade balanced measurement on the current blade speed. The mower's spindle speed will be increased to the set fall speed for measuring the blade balance.
        /// </summary>
        public Task<bool> StartMeasureBladeBalanced();
        /// <summary>
        /// The result of the last blade balance measurement.
        /// </summary>
        public Task<BladeMotorBalanced> GetBladeBalanced(bool cached = true);

        /// <summary>
        /// Start cutting disk to specified speed.
        /// The PWM has no immediate effect so we need to monitor it later to see when the motor starts.
        /// The task waits max two seconds for the motor to start, after that it throws.
        /// </summary>
        /// <param name="speed"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>True if cutting disk is running, false if it's not.</returns>
        public Task<bool> StartCuttingDisk(short speed, CancellationToken cancellationToken);

        /// <summary>
        /// Change cutting disk speed to specified speed.
        /// </summary>
        /// <param name="speed"></param>
        /// <returns>True if cutting disk is running, false if it's not.</returns>
        public Task<bool> SetCuttingDiskSpeed(short speed);

        /// <summary>
        /// Stop the cutting disk motor.
        /// </summary>
        public Task<bool> StopCuttingDisk();

        /// <summary>
        /// Enable cutting disk motor power.
        /// </summary>
        public Task<bool> EnableCuttingDisk();

        /// <summary>
        /// Do prestart cutting disk imbalance check.
        /// Returns indictment of vibration level in each axis:
        /// * 0 = Acceptable
        /// * 1 = Moderate vibration
        /// * 2 = Severe vibration
        /// * null if the measurement wasn't performed
        ///
        /// This method is blocking for about 1 second.
        /// </summary>
        public Task<List<CuttingDiskImbalance>> GetCuttingDiskImbalanceMeasurement(CancellationToken cancellationToken);

        /// <summary>
        /// Command the mower to play an alert warning sound.
        /// </summary>
        public Task PlayWarningSound();
    }
}
