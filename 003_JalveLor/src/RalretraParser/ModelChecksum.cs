using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#pragma warning disable CS0659
namespace JalveLor.RalretraParser;

/// <summary>
/// Model checksum.
/// </summary>
public class ModelChecksum
{
    /// <summary>
    /// Gets or sets the content.
    /// </summary>
    /// <value>
    /// The content.
    /// </value>
    [JsonProperty("content")]
    [System.Text.Json.Serialization.JsonPropertyName("content")]
    public string Content { get; set; }

    /// <summary>
    /// Gets or sets the type.
    /// </summary>
    /// <value>
    /// The type.
    /// </value>
    [JsonProperty("type")]
    [System.Text.Json.Serialization.JsonPropertyName("type")]
    public string Type { get; set; }
}
