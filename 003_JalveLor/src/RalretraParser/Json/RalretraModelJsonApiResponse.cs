using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser.Json
{
    /// <summary>
    /// A definition as the bucket returns it, wrapped in a body.
    /// </summary>
    public class RalretraModelJsonApiResponse
    {
        [JsonPropertyName("body")]
        public RalretraModelJson Body { get; set; }
    }
}
