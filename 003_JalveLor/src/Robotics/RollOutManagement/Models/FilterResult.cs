/*
 * Obsolete result that pairs one whitelist match with the bundle models that match selected.
 */
using System;
using System.Collections.Generic;
using JalveLor.Bundle;

namespace JalveLor.Robotics.RollOutManagement.Models
{
    [Obsolete]
    public class FilterResult
    {
        public WhiteListMatch WhiteListMatch { get; set; }

        public List<RalretraBoxBundleModel> Bundles { get; set; }
    }
}
