using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// A display board of the third generation on a linked mower: it takes the G3 hardware control
    /// commands on its HMI node and is ready only while the mower is unlocked with the stop button
    /// pressed.
    /// </summary>
    public class DisplayG3Based : Display
    {
        private readonly Func<Task<MowerState>> _mowerStateFunc;

        public DisplayG3Based(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper, MowerNode mainNode, MowerNode hmiNode)
            : base(sendHelper, hmiNode)
        {
            _mowerStateFunc = mowerStateFunc;
        }

        protected override string SetBackLightMessage => "HardwareControl.Backlight(backlight: {0})";

        protected override string TestPatternMessage => "HardwareControl.DisplayTestPattern(testPattern:{0})";

        public override async Task<ReadyState> GetReadyState()
        {
            var mowerState = await _mowerStateFunc();
            var readyState = ReadyState.Available;
            if (mowerState.Locked)
            {
                readyState |= ReadyState.Locked;
            }

            if (!mowerState.StopButtonActive)
            {
                readyState |= ReadyState.StopButtonInactive;
            }

            return readyState;
        }
    }
}
