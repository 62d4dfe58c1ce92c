using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using JalveLor.Bundle;

namespace JalveLor.Robotics.RollOutManagement.Models
{
    /// <summary>
    /// A bundle assigned to a roll-out group, with the state it is assigned in.
    /// </summary>
    public class RolloutAssignedBundle
    {
        [JsonProperty("bundleId")]
        public string BundleId { get; set; }

        [JsonProperty("state")]
        [JsonConverter(typeof(StringEnumConverter))]
        public BundleState BundleState { get; set; }
    }
}
