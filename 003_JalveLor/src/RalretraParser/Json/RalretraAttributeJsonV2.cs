using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser.Json
{
    /// <summary>
    /// A version 2 attribute: read and write name their commands as objects, the protocol carries
    /// the login levels of each operation.
    /// </summary>
    public class RalretraAttributeJsonV2
    {
        [JsonPropertyName("family")]
        public string Family { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonPropertyName("tags")]
        public string[] Tags { get; set; }

        [JsonPropertyName("operations")]
        public string[] Operations { get; set; }

        [JsonPropertyName("read")]
        public IntermediateNestedCommand Read { get; set; }

        [JsonPropertyName("write")]
        public IntermediateNestedCommand Write { get; set; }

        [JsonPropertyName("params")]
        public RalretraAttributeParam[] Params { get; set; }

        [JsonPropertyName("list")]
        public IntermediateFamilyAndName List { get; set; }

        [JsonPropertyName("protocol")]
        public IntermediateRalretraAttributeV2Protocol Protocol { get; set; }
    }

    /// <summary>
    /// A family and name that point at a command or a list.
    /// </summary>
    public class IntermediateFamilyAndName
    {
        [JsonPropertyName("family")]
        public string Family { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// The family and attribute ids with the login levels of the read and write operations.
    /// </summary>
    public class IntermediateRalretraAttributeV2Protocol : RalretraAttributeProtocol
    {
        [JsonPropertyName("read")]
        public IntermediateRalretraAttributeV2CommandProtocol Read { get; set; }

        [JsonPropertyName("write")]
        public IntermediateRalretraAttributeV2CommandProtocol Write { get; set; }
    }
}
