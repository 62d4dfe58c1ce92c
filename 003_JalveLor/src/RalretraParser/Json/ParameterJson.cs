using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser.Json
{
    /// <summary>
    /// An in or out parameter of a method or event. The length may be written as a number or as
    /// text ("-1").
    /// </summary>
    public class ParameterJson
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("length")]
        [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
        public int? Length { get; set; }

        [JsonPropertyName("tags")]
        public string[] Tags { get; set; }
    }
}
