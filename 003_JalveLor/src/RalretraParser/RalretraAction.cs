/*
 * Describes one action of a definition. Each property carries both a Newtonsoft.Json and a
 * System.Text.Json name attribute, so either serializer maps the same lower-case keys.
 */
using Newtonsoft.Json;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// An action of the model: a family/name pair carried out with the Set element.
    /// </summary>
    public class RalretraAction
    {
        [JsonProperty("family")]
        [System.Text.Json.Serialization.JsonPropertyName("family")]
        public string Family { get; set; } = string.Empty;

        [JsonProperty("name")]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("description")]
        [System.Text.Json.Serialization.JsonPropertyName("description")]
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Unlike Family, Name and Description, Set and ParamIndex have no default and stay null
        /// when the key is absent.
        /// </summary>
        [JsonProperty("set")]
        [System.Text.Json.Serialization.JsonPropertyName("set")]
        public string Set { get; set; }

        [JsonProperty("paramIndex")]
        [System.Text.Json.Serialization.JsonPropertyName("paramIndex")]
        public string ParamIndex { get; set; }
    }
}
