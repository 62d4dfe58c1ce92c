using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser.Json
{
    /// <summary>
    /// A bit field of a type; its type gives its width.
    /// </summary>
    public class BitElementJson
    {
        [JsonPropertyName("key")]
        public string Key { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; } = string.Empty;
    }
}
