/*
 * Models a version-2 attribute-list entry that both Newtonsoft.Json and System.Text.Json can read,
 * since each property carries both attribute kinds with the same JSON name. ConvertToV1 maps it
 * onto the older RalretraAttributeList shape. Family, name, description and protocol carry over,
 * the tag array becomes a set, and a placeholder index parameter is filled in. Key and both
 * Operations arrays are not carried into the result.
 */
using Newtonsoft.Json;
using System;

namespace JalveLor.RalretraParser {
  public class RalretraAttributeListV2
  {
    [JsonProperty("family")]
    [System.Text.Json.Serialization.JsonPropertyName("family")]
    public string Family { get; set; }

    [JsonProperty("name")]
    [System.Text.Json.Serialization.JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonProperty("description")]
    [System.Text.Json.Serialization.JsonPropertyName("description")]
    public string Description { get; set; } = String.Empty;

    [JsonProperty("tags")]
    [System.Text.Json.Serialization.JsonPropertyName("tags")]
    public string[] Tags { get; set; }

    [JsonProperty("key")]
    [System.Text.Json.Serialization.JsonPropertyName("key")]
    public RalretraAttributeListV2Key Key { get; set; }

    [JsonProperty("protocol")]
    [System.Text.Json.Serialization.JsonPropertyName("protocol")]
    public RalretraAttributeListIndexProtocol Protocol { get; set; }

    [JsonProperty("operations")]
    [System.Text.Json.Serialization.JsonPropertyName("operations")]
    public string[] Operations { get; set; }

    public RalretraAttributeList ConvertToV1 () {
      return new RalretraAttributeList() {
        Family = this.Family,
        Name = this.Name,
        Description = this.Description,
        Protocol = this.Protocol,
        Tags = new System.Collections.Generic.HashSet<string>(this.Tags ?? Array.Empty<string>()),
        IndexParam = new RalretraAttributeParam() { Name = "<no index name>" },
      };
    }
  }

  /// <summary>
  /// Read from the "key" JSON object: a type name plus its own operations string list.
  /// </summary>
  public class RalretraAttributeListV2Key {
    [JsonProperty("type")]
    [System.Text.Json.Serialization.JsonPropertyName("type")]
    public string TypeName { get; set; }

    [JsonProperty("operations")]
    [System.Text.Json.Serialization.JsonPropertyName("operations")]
    public string[] Operations { get; set; }
  }
}
