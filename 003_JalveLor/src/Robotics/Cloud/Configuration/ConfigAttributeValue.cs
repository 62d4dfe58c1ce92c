using Newtonsoft.Json;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics.Cloud.Configuration
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ConfigAttributeValue
    {
        /// <summary>
        /// Only the parameter name and text value are serialized; the RalretraArgument stays local.
        /// </summary>
        [JsonProperty("param")]
        public string Parameter { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonIgnore]
        public RalretraArgument RalretraArgument { get; set; }
    }
}
