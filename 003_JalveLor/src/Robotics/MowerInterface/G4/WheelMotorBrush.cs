/*
 * Controls the left and right wheel brush motors on one brush node through SendHelper text
 * commands. Speed is given as a percentage and scaled to the brush controller's raw range, then
 * sent per brush index, right before left. Running is switched for both brushes in a single
 * command whose reply is checked against the request. Readiness comes from the mower state
 * supplied by the caller, and ComponentInfo describes the brush board.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.G4.Components;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class WheelMotorBrush : NoCacheComponentBase, IWheelMotorBrush, IComponentReady
    {
        private const string GetMeasuredSpeedMessage = "WheelBrush.GetMeasuredSpeed(index:{0})";
        private const string GetCurrentMessage = "WheelBrush.GetCurrent(index:{0})";
        private const string SetIsRunningMessage = "WheelBrushes.Run(isRunning:{0})";
        private const string SetSpeedMessage = "WheelBrush.SetSpeed(index:{0}, speed:{1})";
        private const string IsRunningValue = "isRunning";
        private const string SpeedValue = "speed";
        private const string CurrentValue = "current";

        /// <summary>
        /// The brush indexes are fixed here rather than depending on mounting: index 1 is left and
        /// index 0 is right.
        /// </summary>
        private const int LeftIndex = 1;
        private const int RightIndex = 0;
        /// <summary>
        /// Raw speed for 100 percent, so 50 percent becomes 1000 and -100 becomes -2000.
        /// Percentages are not range-checked before scaling.
        /// </summary>
        private const short MaxPower = 2000;

        private readonly MowerNode _brushNode;
        private readonly Func<Task<MowerState>> _mowerStateFunc;

        public WheelMotorBrush(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper, MowerNode brushNode,
            bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper)
        {
            _brushNode = brushNode;
            _mowerStateFunc = mowerStateFunc;
            ComponentInfo = new WheelMotorBrushComponent(brushNode, sendHelper, cacheEnabled, expiresAfter);
        }

        public IComponentInfo ComponentInfo { get; }

        /// <summary>
        /// Only the stop button blocks the brushes; unlike WheelMotor, a folded mower still reports
        /// Available.
        /// </summary>
        public async Task<ReadyState> GetReadyState()
        {
            MowerState state = await _mowerStateFunc();
            var readyState = ReadyState.Available;

            if (state.StopButtonActive)
            {
                readyState |= ReadyState.StopButtonActive;
            }

            return readyState;
        }

        /// <summary>
        /// Each reading formats the fixed index into the query and returns one reply field from the
        /// brush node.
        /// </summary>
        public async Task<short?> GetMeasuredSpeedRight(bool cached = true)
        {
            string command = string.Format(GetMeasuredSpeedMessage, RightIndex);
            return await SendHelper.Get<short?>(command, SpeedValue, _brushNode);
        }

        public async Task<short?> GetMeasuredSpeedLeft(bool cached = true)
        {
            string command = string.Format(GetMeasuredSpeedMessage, LeftIndex);
            return await SendHelper.Get<short?>(command, SpeedValue, _brushNode);
        }

        public async Task<short?> GetCurrentLeft(bool cached = true)
        {
            string command = string.Format(GetCurrentMessage, LeftIndex);
            return await SendHelper.Get<short?>(command, CurrentValue, _brushNode);
        }

        public async Task<short?> GetCurrentRight(bool cached = true)
        {
            string command = string.Format(GetCurrentMessage, RightIndex);
            return await SendHelper.Get<short?>(command, CurrentValue, _brushNode);
        }

        /// <summary>
        /// Sets the right brush first. If that command is rejected, the left brush is left
        /// unchanged and false is returned.
        /// </summary>
        public async Task<bool> SetSpeed(sbyte power)
        {
            bool success = await SetSpeedRight(power);
            if (success)
            {
                success = await SetSpeedLeft(power);
            }

            return success;
        }

        /// <summary>
        /// Sends one run command for both brushes and returns true only when the reply's isRunning
        /// equals the request, so a null value gives false. The bool appears as True or False in
        /// the command text.
        /// </summary>
        public async Task<bool> SetRunning(bool running)
        {
            string command = string.Format(SetIsRunningMessage, running);
            bool? isRunning = await SendHelper.GetNullableBoolean(command, IsRunningValue, _brushNode);

            if (isRunning == running)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private async Task<bool> SetSpeedRight(sbyte power)
        {
            // The percentage is scaled by GetPowerValue before the index and value are formatted
            // into the SetSpeed command.
            short powerValue = GetPowerValue(power);
            return !(await SendHelper.ExecFunction(string.Format(SetSpeedMessage, RightIndex, powerValue),
                _brushNode)).Failed;
        }

        private async Task<bool> SetSpeedLeft(sbyte power)
        {
            short powerValue = GetPowerValue(power);
            return !(await SendHelper.ExecFunction(string.Format(SetSpeedMessage, LeftIndex, powerValue),
                _brushNode)).Failed;
        }

        private short GetPowerValue(sbyte powerPercentage)
        {
            // Convert from percent to absolute power value.
            return (short) (MaxPower * ((float) powerPercentage / 100));
        }
    }
}
