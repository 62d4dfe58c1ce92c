using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Reflection.Metadata;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class MowerSettingsP2Z : MowerSettings
    {
        private const string GetFairwayCuttingEnabledString = @"FairwayCutting.GetEnabled()";
        private const string SetFairwayCuttingEnabledString = @"FairwayCutting.SetEnabled(enabled:{0})";
        private const string FairwayEnabledValue             = @"enabled";

        public MowerSettingsP2Z(MowerNode mainNode, LoopSensor frontLoopSensor, LoopSensor rearLoopSensor, SendHelper sendHelper) : base(mainNode, frontLoopSensor, rearLoopSensor, sendHelper) { }

        //  This function is added as an override to M4 because of a bug in the current Main board software, where the function is returning CUT_RATE_LOOP_SENSOR (0) instead of 
        //  CUT_RATE_NONE (1) when the loop sensor is disabled.
        //  Once this bug is fixed in the Main board software, this function can be removed again.
        public override async Task<bool?> GetLoopDetectionEnabled(bool cached = true)
        {
            // The version check runs on every call, even when cached is true, and a match reports
            // detection as off without asking the base class.
            if (await WorkAroundForNewMainBoard()) return false;
            return await base.GetLoopDetectionEnabled(cached);
        }

        // get from owl that fairway cutting is enabled
        public async Task<bool> GetFairwayCuttingEnabled()
        {
            // The reply's "enabled" field becomes the result.
            return await SendHelper.Get<bool>(GetFairwayCuttingEnabledString, FairwayEnabledValue, MainNode);
        }

        //send fairway cutting enable to owl
        public async Task<bool> SetFairwayCuttingEnabled(bool enabled)
        {
            // The main board gets 1 or 0, because formatting the bool directly would insert "True"
            // or "False".
            string call = string.Format(SetFairwayCuttingEnabledString, enabled ? 1 : 0);
            IResponse sr = await SendHelper.ExecFunction(call, MainNode, 2000);
            // True only means the send was not reported as failed; the new state is not read back.
            return !sr.Failed;
        }
        #region DevelopmentHelp
        private async Task<bool> WorkAroundForNewMainBoard()
        {
            string swVersion = await SendHelper.GetString("SwInfo.GetSwVersionStringAppl()", "swVersionString", MainNode);
            //old main boards return null and "print(SwInfo.GetSwVersionStringAppl())" is not valid, print fails and this is okay!
            if (swVersion == null) return true; 
            // Any version string starting with "40.152" gets the workaround.
            if (swVersion.StartsWith("40.152")) return true;
            return false;
        }
        #endregion
    }
}
