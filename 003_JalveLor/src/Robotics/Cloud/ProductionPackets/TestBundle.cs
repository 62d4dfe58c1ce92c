using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.ProductionPackets
{
    /// <summary>
    /// Station or bundle identity used for authentication, serialized as "id" plus "stationType".
    /// </summary>
    public class TestBundle
    {
        // bundle id which will be used for authentication. It could be station id or test bundle id
        [JsonProperty("id")]
        public string ReferenceId { get; set; }

        /// <summary>
        /// Newtonsoft writes this enum as its number unless a converter says otherwise, so
        /// reordering StationType members changes the wire value.
        /// </summary>
        [JsonProperty("stationType")]
        public StationType StationType { get; set; }
    }
}
