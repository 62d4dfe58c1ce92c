using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// The red and orange tail lights, driven through the same LED interface as the headlights.
    /// </summary>
    public class Taillights : NoCacheComponentBase, ITaillights
    {
        private const string SetModeMessage = "LED.SetMode(index: {0}, mode:{1})";
        private const string GetModeMessage = "LED.GetMode(index: {0})";
        private const string ModeValue = "mode";
        private const string StateOn = "1";
        private const string StateOff = "0";

        private readonly MowerNode _lightNode;

        public Taillights(SendHelper sendHelper, MowerNode lightNode, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper)
        {
            _lightNode = lightNode;
        }

        public async Task SetOn(HeadLightIndex index = HeadLightIndex.TailLightOrange)
        {
            await SendHelper.ExecFunction(string.Format(SetModeMessage, (int)index, StateOn), _lightNode);
        }

        public async Task SetOff(HeadLightIndex index = HeadLightIndex.TailLightOrange)
        {
            await SendHelper.ExecFunction(string.Format(SetModeMessage, (int)index, StateOff), _lightNode);
        }

        /// <summary>
        /// The lights are available when the node answers for the orange tail light's mode.
        /// </summary>
        public async Task<bool?> GetAvailable(bool cached = true)
        {
            var response = await SendHelper.ExecFunction(string.Format(GetModeMessage, (int)HeadLightIndex.TailLightOrange), _lightNode);
            return !response.Failed && response.ContainsKey(ModeValue);
        }
    }
}
