using Newtonsoft.Json;

namespace JalveLor.RalretraParser {
  /// <summary>
  /// An attribute parameter is the detailed description of the RALRETRA attribute data
  /// type, its purpose and usage.
  /// </summary>
  public class RalretraAttributeParam
  {
    /// <summary>
    /// Defaults to empty so a parameter without a name never reads as null.
    /// </summary>
    [JsonProperty("name")]
    [System.Text.Json.Serialization.JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Left out of JSON in both serializers; only TypeName is written, so Type must be rebuilt
    /// after reading.
    /// </summary>
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public RalretraTypeElement Type { get; set; } = new RalretraTypeElement();

    [JsonProperty("type")]
    [System.Text.Json.Serialization.JsonPropertyName("type")]
    public string TypeName { get; set; }

    /// <summary>
    /// Type is cloned so the copy can be changed without touching the source.
    /// </summary>
    public RalretraAttributeParam Clone()
    {
      return new RalretraAttributeParam
      {
        Name = this.Name,
        Type = this.Type.Clone(),
        TypeName = this.TypeName
      };
    }
  }
}
