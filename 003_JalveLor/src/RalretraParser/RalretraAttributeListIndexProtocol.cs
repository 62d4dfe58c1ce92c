using Newtonsoft.Json;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// Family id and list id of an attribute list on the transport protocol.
    /// </summary>
    public class RalretraAttributeListIndexProtocol
    {
        [JsonProperty("familyId")]
        [System.Text.Json.Serialization.JsonPropertyName("familyId")]
        public string FamilyId { get; set; } = string.Empty;

        [JsonProperty("listId")]
        [System.Text.Json.Serialization.JsonPropertyName("listId")]
        public string ListId { get; set; } = string.Empty;
    }
}
