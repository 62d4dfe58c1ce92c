/*
 * Public form of a whitelist group, built from and turned back into the JSON model by
 * RollOutManagementExtensions.
 */
using System.Collections.Generic;
using JalveLor.Bundle;
using JalveLor.Robotics.RollOutManagement;
using JalveLor.Robotics.RollOutManagement.Models;

namespace JalveLor.Robotics.Cloud.RollOutManagement
{
    public class WhiteListGroupItem
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public bool Enabled { get; set; }

        public IEnumerable<string> Bundles { get; set; }

        public IEnumerable<RolloutBranch> Branches { get; set; }

        public EnvironmentType Environment { get; set; }

        /// <summary>
        /// GroupType picks which of the three configuration properties below is used. After
        /// conversion, the other two are null.
        /// </summary>
        public RollOutManagementWhitelistGroupType GroupType { get; set; }

        public DateRangeConfiguration DateRangeConfiguration { get; set; }

        public ProductNumberConfiguration ProductNumberConfiguration { get; set; }

        public SerialNumberConfiguration SerialNumberConfiguration { get; set; }

        public bool IsLockedOnState { get; set; }

        /// <summary>
        /// Null means no state is set. When stored, the state is written as its integer value.
        /// </summary>
        public BundleState? BundleState { get; set; }

        public int? DeviceType { get; set; }

        public int? DeviceVariant { get; set; }
    }
}
