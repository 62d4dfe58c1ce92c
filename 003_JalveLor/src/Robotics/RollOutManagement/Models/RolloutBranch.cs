using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using JalveLor.Bundle;

namespace JalveLor.Robotics.RollOutManagement.Models
{
    /// <summary>
    /// A specific BranchState used in RolloutManagement.
    /// For branches, BundleState specifies the bundle state from where the bundle is being promoted, so 
    /// if a branch is New-state, bundles are being promoted from Verification => New
    /// </summary>
    public class RolloutBranch
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// StringEnumConverter writes and reads the enum by name rather than by number.
        /// </summary>
        [JsonProperty("state")]
        [JsonConverter(typeof(StringEnumConverter))]
        public BundleState BundleState { get; set; }
    }
}
