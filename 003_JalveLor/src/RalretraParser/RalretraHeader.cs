using System.Collections.Generic;
using System;
using JalveLor.RalretraParser.Json;

using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser
{
  /// <summary>
  /// Header of a RALRETRA file; string fields default to empty, but ProtocolItems stays null when
  /// absent.
  /// </summary>
  public class RalretraHeader
  {
    [JsonPropertyName("schema")]
    public string Schema { get; set; } = String.Empty;

    [JsonPropertyName("version")]
    public string Version { get; set; } = String.Empty;

    [JsonPropertyName("created")]
    public string Created { get; set; } = String.Empty;

    [JsonPropertyName("protocolName")]
    public string ProtocolName { get; set; } = String.Empty;

    /// <summary>
    /// Read through KeyValueListDictionaryConverter rather than as a plain JSON object.
    /// </summary>
    [JsonPropertyName("protocol")]
    [JsonConverter(typeof(KeyValueListDictionaryConverter))]
    public Dictionary<string, string> ProtocolItems { get; set; }
  }
}
