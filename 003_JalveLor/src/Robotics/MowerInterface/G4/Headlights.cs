/*
 * Switches the mower's headlight LEDs on and off by sending an LED mode request to the front
 * motor-control node. ConvertToInt turns the requested headlight into an LED index, which is sent
 * together with mode 1 or 0. Themes and availability are not supported: HasTheme is false, and the
 * theme and availability members throw.
 */
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class Headlights : NoCacheComponentBase, IHeadlights
    {
        private const string HeadlightStateOn = "1";
        private const string HeadlightStateOff = "0";
        private const string HeadlightMessage = "LED.SetMode(index: {0}, mode:{1})";
        private readonly MowerNode _motorControlFrontNode;
        
        public Headlights(SendHelper sendHelper, MowerNode motorControlFrontNode) : base(sendHelper)
        {
            _motorControlFrontNode = motorControlFrontNode;
        }

        public bool HasTheme { get { return false; } }

        public async Task SetOn(HeadLightIndex index = HeadLightIndex.RightHeadlightWhite)
        {
            // For example, SetOn(LeftHeadlightOrange) sends LED.SetMode(index: 3, mode:1). The
            // command result is not passed back to the caller.
            await SendHelper.ExecFunction(string.Format(HeadlightMessage, ConvertToInt(index), HeadlightStateOn), 
                _motorControlFrontNode);
        }

        public async Task SetOff(HeadLightIndex index = HeadLightIndex.RightHeadlightWhite)
        {
            await SendHelper.ExecFunction(string.Format(HeadlightMessage, ConvertToInt(index), HeadlightStateOff), 
                _motorControlFrontNode);
        }

        public int ConvertToInt(HeadLightIndex index)
        {
            switch (index)
            {
                case HeadLightIndex.RightHeadlightWhite:
                    return 0;
                case HeadLightIndex.RightHeadlightOrange:
                    return 1;
                case HeadLightIndex.LeftHeadlightWhite:
                    return 2;
                case HeadLightIndex.LeftHeadlightOrange:
                    return 3;
                // Any other index value falls back to 0, the same LED as RightHeadlightWhite.
                default:
                    return 0;
            }
        }

        public Task<bool?> GetAvailable(bool cached = true)
        {
            throw new System.NotImplementedException();
        }

        public Task<HeadlightTheme> GetTheme()
        {
            throw new System.NotImplementedException();
        }

        public Task SetTheme(HeadlightTheme theme = HeadlightTheme.HeadlightsSolidOrange)
        {
            throw new System.NotImplementedException();
        }
    }
}
