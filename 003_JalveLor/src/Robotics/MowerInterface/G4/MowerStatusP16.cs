/*
 * Mower status for the P16 variant, which inherits all behaviour except the PIN check and builds
 * the default operating statistics in the base class.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class MowerStatusP16 : MowerStatus
    {
        private const string LocalOperatorLoggedInMessage = "Authentication.IsLocalOperatorLoggedIn()";
        private const string LocalOperatorLoggedInValue = "localOperatorLoggedIn";

        public MowerStatusP16(SendHelper sendHelper,
            MowerNode mainNode,
            MowerNode bmsNode,
            MowerNode mainInstallerNode,
            bool cacheEnabled,
            TimeSpan expiresAfter)
            : base(sendHelper, mainNode, bmsNode, mainInstallerNode)
        {
        }

        public override async Task<bool?> GetIsEnterPinCodeRequired(bool cached = true)
        {
            // No node is passed here, so SendHelper's default node answers the login query.
            var loggedIn = await SendHelper.Get<bool?>(LocalOperatorLoggedInMessage, LocalOperatorLoggedInValue);

            // A logged-out local operator means a PIN must be entered; no answer gives null.
            return !loggedIn;
        }
    }
}
