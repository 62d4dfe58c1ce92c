/*
 * Obsolete record of one whitelist group hit. It holds the kind of group that matched, its name
 * and id, and its state lock, all copied from the group.
 */
using System;
using JalveLor.Bundle;

namespace JalveLor.Robotics.RollOutManagement.Models
{
    [Obsolete]
    public class WhiteListMatch
    {
        public RollOutManagementWhitelistGroupType GroupType { get; set; }

        public string Name { get; set; }

        public string Id { get; set; }

        public bool IsLockedOnState { get; set; }

        public BundleState? BundleState { get; set; }
    }
}
