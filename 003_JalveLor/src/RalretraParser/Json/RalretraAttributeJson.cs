using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser.Json
{
    /// <summary>
    /// A version 1 attribute: get and set name their elements as "Family.Command", list names a
    /// list of the attribute's family.
    /// </summary>
    public class RalretraAttributeJson
    {
        [JsonPropertyName("family")]
        public string Family { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonPropertyName("type")]
        public RalretraAttributeTypeJson Type { get; set; } = new RalretraAttributeTypeJson();

        [JsonPropertyName("get")]
        public string Get { get; set; }

        [JsonPropertyName("set")]
        public string Set { get; set; }

        [JsonPropertyName("protocol")]
        public RalretraAttributeProtocol Protocol { get; set; }

        [JsonPropertyName("params")]
        public string[] Params { get; set; }

        [JsonPropertyName("paramIndex")]
        public string ParamIndex { get; set; }

        [JsonPropertyName("list")]
        public string List { get; set; }
    }

    public class RalretraAttributeTypeJson
    {
        /// <summary>
        /// setting, realTimeData or deviceInfo.
        /// </summary>
        [JsonPropertyName("kind")]
        public string Kind { get; set; }
    }
}
