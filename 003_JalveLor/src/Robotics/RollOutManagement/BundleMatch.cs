using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using JalveLor.Bundle;

namespace JalveLor.Robotics.RollOutManagement
{
    /// <summary>
    /// A bundle chosen for a device, and by which rule it was chosen (the subclass).
    /// </summary>
    public abstract class BundleMatch
    {
        protected BundleMatch(RalretraBoxBundleModel bundle)
        {
            Bundle = bundle;
        }

        [JsonProperty("bundle")]
        public RalretraBoxBundleModel Bundle { get; }
    }

    /// <summary>
    /// No whitelist group or branch matched: the newest allowed bundle was taken.
    /// </summary>
    public class FallbackBundleMatch : BundleMatch
    {
        public FallbackBundleMatch(RalretraBoxBundleModel bundle) : base(bundle)
        {
        }
    }

    /// <summary>
    /// The bundle was taken from the named branch.
    /// </summary>
    public class BranchBundleMatch : BundleMatch
    {
        public BranchBundleMatch(string branchName, RalretraBoxBundleModel bundle) : base(bundle)
        {
            BranchName = branchName;
        }

        [JsonProperty("branchName")]
        public string BranchName { get; }
    }

    /// <summary>
    /// The bundle was taken from one of the whitelist's base branches.
    /// </summary>
    public class BaseBranchBundleMatch : BranchBundleMatch
    {
        public BaseBranchBundleMatch(string branchName, RalretraBoxBundleModel bundle) : base(branchName, bundle)
        {
        }
    }

    /// <summary>
    /// The bundle was assigned by a whitelist group the device belongs to.
    /// </summary>
    public abstract class RolloutGroupBundleMatch : BundleMatch
    {
        protected RolloutGroupBundleMatch(string groupName, BundleMatchSelectionType selectionType, RalretraBoxBundleModel bundle) : base(bundle)
        {
            GroupName = groupName;
            SelectionType = selectionType;
        }

        [JsonProperty("groupName")]
        public string GroupName { get; }

        [JsonProperty("selectionType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public BundleMatchSelectionType SelectionType { get; }
    }

    public class SerialNumberBundleMatch : RolloutGroupBundleMatch
    {
        public SerialNumberBundleMatch(string groupName, BundleMatchSelectionType selectionType, RalretraBoxBundleModel bundle)
            : base(groupName, selectionType, bundle)
        {
        }
    }

    public class ProductNumberBundleMatch : RolloutGroupBundleMatch
    {
        public ProductNumberBundleMatch(string groupName, BundleMatchSelectionType selectionType, RalretraBoxBundleModel bundle)
            : base(groupName, selectionType, bundle)
        {
        }
    }

    public class ProductionDateBundleMatch : RolloutGroupBundleMatch
    {
        public ProductionDateBundleMatch(string groupName, BundleMatchSelectionType selectionType, RalretraBoxBundleModel bundle)
            : base(groupName, selectionType, bundle)
        {
        }
    }
}
