/*
 * Family, name, description and tags record that is mapped only through System.Text.Json
 * attributes. Every property defaults to an empty value rather than null, including the Tags list.
 */
using System.Collections.Generic;

namespace JalveLor.RalretraParser
{
  public class RalretraDocumentation
  {
    [System.Text.Json.Serialization.JsonPropertyName("family")]
    public string Family { get; set; } = string.Empty;

    [System.Text.Json.Serialization.JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [System.Text.Json.Serialization.JsonPropertyName("description")]
    public string Description { get; set; } = string.Empty;

    [System.Text.Json.Serialization.JsonPropertyName("tags")]
    public List<string> Tags { get; set; } = new List<string>();
  }
}
