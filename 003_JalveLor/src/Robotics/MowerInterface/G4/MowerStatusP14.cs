/*
 * Mower status for the P14 variant: the PIN requirement is the negated local operator login state
 * read from the main node, and everything else is inherited.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class MowerStatusP14 : MowerStatus
    {
        private const string LocalOperatorLoggedInMessage = "Authentication.IsLocalOperatorLoggedIn()";
        private const string LocalOperatorLoggedInValue = "localOperatorLoggedIn";
        private readonly IMowerNode _mainNode;

        public MowerStatusP14(SendHelper sendHelper,
            MowerNode mainNode,
            MowerNode bmsNode,
            MowerNode mainInstallerNode,
            IOperatingStatistics operatingStatistics = null)
            : base(sendHelper, mainNode, bmsNode, mainInstallerNode, operatingStatistics)
        {
            _mainNode = mainNode;
        }

        public override async Task<bool?> GetIsEnterPinCodeRequired(bool cached = true)
        {
            var loggedIn = await SendHelper.Get<bool?>(LocalOperatorLoggedInMessage, LocalOperatorLoggedInValue, _mainNode);

            // True when the local operator is not logged in; stays null when the login state could
            // not be read.
            return !loggedIn;
        }
    }
}
