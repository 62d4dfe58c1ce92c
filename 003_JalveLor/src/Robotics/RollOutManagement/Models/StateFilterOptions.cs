/*
 * Obsolete settable flags for allowing the New and Beta states by whitelist or by default, plus a
 * branch name; it holds no logic.
 */
using System;

namespace JalveLor.Robotics.RollOutManagement.Models
{
    [Obsolete]
    public class StateFilterOptions
    {
        public bool StateNewAllowedViaWhitelist { get; set; }

        public bool StateBetaAllowedViaWhitelist { get; set; }

        public bool AllowDefaultNew { get; set; }

        public bool AllowDefaultBeta { get; set; }

        public string Branch { get; set; }
    }
}
