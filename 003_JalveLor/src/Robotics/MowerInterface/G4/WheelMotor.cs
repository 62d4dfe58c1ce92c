/*
 * Drives the mower's two wheel motors through SendHelper text commands sent to two nodes.
 * Per-wheel power, speed, current, brake release and running checks go to the motor control node;
 * the driver mutex, test mode, pause and whole-mower drive commands go to the main node. Start
 * methods release the brake, take the driver mutex and then set power. Stop methods send zero
 * power, poll until the wheel halts and then return the mutex. Every power change goes through
 * RampUpWheel, which steps toward the target and caches the last accepted percentage per wheel.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.G4.Components;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class WheelMotor : NoCacheComponentBase, IWheelMotor, IComponentReady
    {
        public const string GetWheelMotorTypeMessage = "WheelController.GetMotorType()";
        public const string TakeWheelMotorControlMessage = "Driver.TakeDriverMutex(fileId:EXTERNAL_RESERVED_ID_1146)";
        public const string ReleaseWheelMotorControlMessage = "Driver.ReturnDriverMutex(fileId:EXTERNAL_RESERVED_ID_1146)";
        public const string GetCurrentMessage = "WheelController.GetCurrent(index: {0})";
        public const string GetSpeedMessage = "WheelController.GetSpeed(index: {0})";
        private const string ReleaseMotorMessage = "WheelController.Release()";
        private const string SetPowerMessage = "WheelController.SetPower(index: {0}, power: {1})";
        private const string IsRunningMessage = "WheelController.IsRunning()";
        private const string EnableTestModeMessage = "SafetySupervisor.EnableTestMode()";
        private const string MowerAppPauseMessage = "MowerApp.Pause()";
        private const string RunWheelMotorsMessage = "Driver.Drive(speed: {0}, steering: {1})";
        private const string RunWheelMotorsUsingRemoteDriveMessage = "RemoteDriver.Drive(speed: {0}, steering: {1})";
        private const string IsRunningValue = "isRunning";
        private const string SpeedValue = "speed";
        private const string CurrentValue = "current";
        private const string WheelMotorTypeValue = "motorType";
        /// <summary>
        /// Full-scale raw value for SetPower. GetPowerValue maps 100 percent to 4095 and -100
        /// percent to -4095, and 50 percent to 2047 after truncation.
        /// </summary>
        private const short MaxPower = 4095;
        /// <summary>
        /// Percent change per ramp step in RampUpWheel, with a 300 ms pause between steps.
        /// </summary>
        private const sbyte PowerStep = 20;
        /// <summary>
        /// Speed that 100 percent power becomes on the Driver.Drive path of RunWheelMotor, so 50
        /// percent gives 325 mm/s.
        /// </summary>
        private const short MaxSpeedInMillimeterPerSecond = 650;
        private const int AngleTenthsFactor = 10;

        /// <summary>
        /// Per-wheel commands go to this node; _mainNode receives the driver mutex, test mode,
        /// pause and drive commands.
        /// </summary>
        private readonly MowerNode _motorControlNode;
        private readonly MowerNode _mainNode;
        private readonly int _leftWheelIndex;
        private readonly int _rightWheelIndex;

        private readonly Func<Task<MowerState>> _mowerStateFunc;
        /// <summary>
        /// These flags are set and cleared only by this class's start and stop methods and are
        /// never read back from the mower; they decide whether a start call does anything.
        /// </summary>
        private bool _rightWheelMotorRunning;
        private bool _leftWheelMotorRunning;

        public WheelMotor(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper, MowerNode motorControlNode,
            MowerNode mainNode, bool isFront, bool cacheEnabled, TimeSpan expiresAfter) :
            base(sendHelper)
        {
            _motorControlNode = motorControlNode;
            _mainNode = mainNode;
            _mowerStateFunc = mowerStateFunc;

            // Front and rear mounting swap which controller index is left and which is right, and
            // every per-wheel command below goes through these two fields.
            if (isFront)
            {
                _leftWheelIndex = 0;
                _rightWheelIndex = 1;
            }
            else
            {
                _leftWheelIndex = 1;
                _rightWheelIndex = 0;
            }

            ComponentInfo = new MotorControlComponent(motorControlNode, sendHelper, cacheEnabled, expiresAfter);
        }

        public IComponentInfo ComponentInfo { get; }

        /// <summary>
        /// Last power percentage the mower accepted for each wheel. It is null before any change
        /// and after a rejected command.
        /// </summary>
        private sbyte? PowerPercentageLeft { get; set; }

        private sbyte? PowerPercentageRight { get; set; }

        /// <summary>
        /// Formats the wheel index into the speed query and returns the speed field from the motor
        /// control node's reply.
        /// </summary>
        public async Task<short?> GetWheelMotorSpeedLeft(bool cached = true)
        {
            string command = string.Format(GetSpeedMessage, _leftWheelIndex);
            return await SendHelper.Get<short?>(command, SpeedValue, _motorControlNode);
        }

        public async Task<short?> GetWheelMotorSpeedRight(bool cached = true)
        {
            string command = string.Format(GetSpeedMessage, _rightWheelIndex);
            return await SendHelper.Get<short?>(command, SpeedValue, _motorControlNode);
        }

        public async Task<short?> GetWheelMotorCurrentLeft(bool cached = true)
        {
            string command = string.Format(GetCurrentMessage, _leftWheelIndex);
            return await SendHelper.Get<short?>(command, CurrentValue, _motorControlNode);
        }

        public async Task<short?> GetWheelMotorCurrentRight(bool cached = true)
        {
            string command = string.Format(GetCurrentMessage, _rightWheelIndex);
            return await SendHelper.Get<short?>(command, CurrentValue, _motorControlNode);
        }

        /// <summary>
        /// Answers from the cache filled by RampUpWheel without querying the mower, so it reflects
        /// the last accepted command rather than a measured value.
        /// </summary>
        public Task<sbyte?> GetWheelMotorPowerLeft(bool cached = true)
        {
            return Task.FromResult(PowerPercentageLeft);
        }

        public Task<sbyte?> GetWheelMotorPowerRight(bool cached = true)
        {
            return Task.FromResult(PowerPercentageRight);
        }

        /// <summary>
        /// Sets the left wheel first and only then the right. A failed or out-of-range left change
        /// leaves the right wheel untouched and returns false.
        /// </summary>
        public async Task<bool> SetWheelMotorsPower(sbyte powerPercentage)
        {
            bool success = await SetLeftWheelMotorPower(powerPercentage);
            if (success)
            {
                success = await SetRightWheelMotorPower(powerPercentage);
            }

            return success;
        }

        /// <summary>
        /// Power is a percentage and angle is in degrees. Both paths send the drive command to the
        /// main node, but only the fallback converts power to mm/s and enables test mode.
        /// </summary>
        public async Task RunWheelMotor(sbyte power, float angle)
        {
            int convertedAngle = ConvertToDegreeTenths(angle);

            // Check if firmware supports running with power. Then follow a different path and use that.
            if (SendHelper.CanExecuteCommand(RunWheelMotorsUsingRemoteDriveMessage))
            {
                string command = string.Format(RunWheelMotorsUsingRemoteDriveMessage, power, convertedAngle);
                await SendHelper.ExecFunction(command, _mainNode);
            }
            else
            {
                // Convert from percent to absolute mm/s.
                var speed = (short) (MaxSpeedInMillimeterPerSecond * ((float) power / 100));

                // Test mode is enabled before every Driver.Drive call on this path, whereas the
                // RemoteDriver path sends the percentage unconverted without it.
                await SendHelper.ExecFunction(EnableTestModeMessage, _mainNode);
                string command = string.Format(RunWheelMotorsMessage, speed, convertedAngle);
                await SendHelper.ExecFunction(command, _mainNode);
            }
        }

        /// <summary>
        /// Returns false only when both wheels are already flagged running. If just one is running,
        /// the brake is still released, the mutex is taken, and power is set for both wheels.
        /// </summary>
        public async Task<bool> StartWheelMotors(sbyte powerPercentage, CancellationToken cancellationToken)
        {
            if (_leftWheelMotorRunning && _rightWheelMotorRunning)
            {
                return false;
            }

            // The mutex is taken even when the brake release was rejected; in that case the flags
            // and power are left alone and false is returned. A cancelled token makes the 100 ms
            // wait throw before the mutex step.
            bool success = await ReleaseMotorBrake(cancellationToken);

            await TakeWheelMotorControl();

            if (success)
            {
                _leftWheelMotorRunning = true;
                _rightWheelMotorRunning = true;
                success = await SetWheelMotorsPower(powerPercentage);
            }

            return success;
        }

        /// <summary>
        /// Returns true without sending anything when the right wheel is already flagged running.
        /// </summary>
        public async Task<bool> StartRightWheelMotor(sbyte powerPercentage, CancellationToken cancellationToken)
        {
            if (_rightWheelMotorRunning)
            {
                return true;
            }

            bool success = await ReleaseMotorBrake(cancellationToken);

            await TakeWheelMotorControl();

            if (success)
            {
                _rightWheelMotorRunning = true;
                success = await SetRightWheelMotorPower(powerPercentage);
            }

            return success;
        }

        /// <summary>
        /// Returns false without sending anything when the left wheel is already flagged running.
        /// </summary>
        public async Task<bool> StartLeftWheelMotor(sbyte powerPercentage, CancellationToken cancellationToken)
        {
            if (_leftWheelMotorRunning)
            {
                return false;
            }

            bool success = await ReleaseMotorBrake(cancellationToken);

            await TakeWheelMotorControl();

            if (success)
            {
                _leftWheelMotorRunning = true;
                success = await SetLeftWheelMotorPower(powerPercentage);
            }

            return success;
        }

        /// <summary>
        /// Sends zero power to both wheels and repeats it every 50 ms until the node reports
        /// isRunning false. A null reply counts as still running, so only an explicit false ends
        /// the loop. The method always returns true.
        /// </summary>
        public async Task<bool> StopWheelMotors()
        {
            await SetWheelMotorsPower(0);
            bool? running = await SendHelper.GetNullableBoolean(IsRunningMessage, IsRunningValue, _motorControlNode);
            while (running != false)
            {
                await SetWheelMotorsPower(0);
                await Task.Delay(50);
                running = await SendHelper.GetNullableBoolean(IsRunningMessage, IsRunningValue, _motorControlNode);
            }

            await ReleaseWheelMotorControl();
            _leftWheelMotorRunning = false;
            _rightWheelMotorRunning = false;
            return true;
        }

        /// <summary>
        /// Stops only the right wheel, polling its speed every 50 ms until it reads zero. Unlike
        /// StopWheelMotors, a null reading also ends the loop. The driver mutex is returned even if
        /// the left wheel is still flagged running.
        /// </summary>
        public async Task<bool> StopRightWheelMotors()
        {
            await SetRightWheelMotorPower(0);
            short? speed = await GetWheelMotorSpeedRight();
            while (speed != null && (int?) speed != 0)
            {
                await SetRightWheelMotorPower(0);
                await Task.Delay(50);
                speed = await GetWheelMotorSpeedRight();
            }

            await ReleaseWheelMotorControl();
            _rightWheelMotorRunning = false;
            return true;
        }

        /// <summary>
        /// Same sequence as StopRightWheelMotors for the left wheel, and a null speed likewise ends
        /// the wait.
        /// </summary>
        public async Task<bool> StopLeftWheelMotors()
        {
            await SetLeftWheelMotorPower(0);
            short? speed = await GetWheelMotorSpeedLeft();
            while (speed != null && (int?) speed != 0)
            {
                await SetLeftWheelMotorPower(0);
                await Task.Delay(50);
                speed = await GetWheelMotorSpeedLeft();
            }

            await ReleaseWheelMotorControl();
            _leftWheelMotorRunning = false;
            return true;
        }

        /// <summary>
        /// Pauses the mower application on the main node. Nothing in this class calls it, so
        /// callers decide when it runs.
        /// </summary>
        public async Task InitializeWheelMotors()
        {
            await SendHelper.ExecFunction(MowerAppPauseMessage, _mainNode);
        }

        public async Task<int?> GetWheelMotorType()
        {
            // Unlike the other queries here, no node is passed with this command.
            return await SendHelper.Get<int?>(GetWheelMotorTypeMessage, WheelMotorTypeValue);
        }

        /// <summary>
        /// Enables safety supervisor test mode on the main node and reports whether that command
        /// was accepted.
        /// </summary>
        public async Task<bool> EnableWheelMotor()
        {
            IResponse response = await SendHelper.ExecFunction(EnableTestModeMessage, _mainNode);
            return !response.Failed;
        }

        /// <summary>
        /// Starts from Available and ORs in a flag for each blocking condition. A pressed stop
        /// button on a folded mower yields Available | StopButtonActive | Folded.
        /// </summary>
        public async Task<ReadyState> GetReadyState()
        {
            MowerState state = await _mowerStateFunc();
            var readyState = ReadyState.Available;

            if (state.StopButtonActive)
            {
                readyState |= ReadyState.StopButtonActive;
            }

            if (state.Folded)
            {
                readyState |= ReadyState.Folded;
            }

            return readyState;
        }

        /// <summary>
        /// Releases the wheel brake and waits 100 ms before returning whether the release was
        /// accepted. The wait honours the cancellation token and throws if the token fires.
        /// </summary>
        private async Task<bool> ReleaseMotorBrake(CancellationToken cancellationToken)
        {
            IResponse response = await SendHelper.ExecFunction(ReleaseMotorMessage, _motorControlNode);
            await Task.Delay(100, cancellationToken);
            return !response.Failed;
        }

        /// <summary>
        /// Takes the driver mutex on the main node; the reply is not checked.
        /// </summary>
        private async Task TakeWheelMotorControl()
        {
            await SendHelper.ExecFunction(TakeWheelMotorControlMessage, _mainNode);
        }

        private async Task ReleaseWheelMotorControl()
        {
            await SendHelper.ExecFunction(ReleaseWheelMotorControlMessage, _mainNode);
        }

        /// <summary>
        /// Percentages outside -100..100 are rejected before any command is sent, so the cached
        /// power stays as it was.
        /// </summary>
        private async Task<bool> SetRightWheelMotorPower(sbyte powerPercentage)
        {
            if (powerPercentage < -100 || powerPercentage > 100)
            {
                return false;
            }

            return await RampUpWheel(_rightWheelIndex, powerPercentage, false);
        }


        private async Task<bool> SetLeftWheelMotorPower(sbyte powerPercentage)
        {
            if (powerPercentage < -100 || powerPercentage > 100)
            {
                return false;
            }

            return await RampUpWheel(_leftWheelIndex, powerPercentage, true);
        }

        /// <summary>
        /// Ramps from the cached percentage, or 0 if none, to the target. For example, cached 0 and
        /// target 50 sends 20, 40 and then 50 percent, which are raw 819, 1638 and 2047, with 300
        /// ms pauses after the first two. After each accepted step the cache holds the target, not
        /// the step value. A rejected step clears the cache to null and makes the result false, but
        /// the ramp continues.
        /// </summary>
        private async Task<bool> RampUpWheel(int wheelIndex, sbyte targetPowerPercentage, bool isLeftWheel)
        {
            sbyte currentPower = 0;
            if (isLeftWheel && PowerPercentageLeft != null)
            {
                currentPower = (sbyte) PowerPercentageLeft;
            }
            else if (!isLeftWheel && PowerPercentageRight != null)
            {
                currentPower = (sbyte) PowerPercentageRight;
            }

            // A zero target is sent directly first, stopping at once; the loop below only ramps
            // down from the previous value if that command fails.
            bool allAccepted = true;
            if (targetPowerPercentage == 0)
            {
                string command = string.Format(SetPowerMessage, wheelIndex, targetPowerPercentage);
                IResponse response = await SendHelper.ExecFunction(command, _motorControlNode);
                if (!response.Failed)
                {
                    SetPowerPercentage(targetPowerPercentage, isLeftWheel);
                    currentPower = targetPowerPercentage;
                }
                else
                {
                    SetPowerPercentage(null, isLeftWheel);
                }
            }

            while (currentPower != targetPowerPercentage)
            {
                // A full step is taken only while more than 20 percent remains; otherwise this
                // lands exactly on the target. The value therefore never passes the target, stays
                // within -100..100, and the loop always ends.
                if (currentPower < targetPowerPercentage && currentPower < targetPowerPercentage - PowerStep)
                {
                    currentPower += PowerStep;
                }
                else if (currentPower > targetPowerPercentage &&
                         currentPower > targetPowerPercentage + PowerStep)
                {
                    currentPower -= PowerStep;
                }
                else
                {
                    currentPower = targetPowerPercentage;
                }

                short power = GetPowerValue(currentPower);

                string command = string.Format(SetPowerMessage, wheelIndex, power);
                IResponse response = await SendHelper.ExecFunction(command, _motorControlNode);
                if (!response.Failed)
                {
                    SetPowerPercentage(targetPowerPercentage, isLeftWheel);
                }
                else
                {
                    SetPowerPercentage(null, isLeftWheel);
                    allAccepted = false;
                }

                // There is no pause after the final step, so a change of 20 percent or less
                // returns right after one command.
                if (currentPower != targetPowerPercentage)
                {
                    await Task.Delay(300);
                }
            }

            return allAccepted && currentPower == targetPowerPercentage;
        }

        private void SetPowerPercentage(sbyte? powerPercentage, bool isLeftWheel)
        {
            if (isLeftWheel)
            {
                PowerPercentageLeft = powerPercentage;
            }
            else
            {
                PowerPercentageRight = powerPercentage;
            }
        }

        private short GetPowerValue(sbyte powerPercentage)
        {
            // Convert from percent to absolute power value.
            return (short) (MaxPower * ((float) powerPercentage / 100));
        }

        /// <summary>
        /// Clamps the angle to ±90 degrees and returns tenths, so 120 gives 900 and -95 gives -900.
        /// </summary>
        private int ConvertToDegreeTenths(float angle)
        {
            // Convert angle in degrees to tenth of degrees.
            // The max limit is 90 degrees since that is the maximum allowed turn angle for the mower. Therefore let's
            // clamp the turn angle from -90 to 90.
            if (angle > 90.0)
            {
                return 900;
            }

            if (angle < -90.0)
            {
                return -900;
            }

            // The cast binds before the multiplication, so the fraction is dropped toward zero:
            // 45.7 gives 450 and -12.9 gives -120.
            return (int) angle * AngleTenthsFactor;
        }
    }
}
