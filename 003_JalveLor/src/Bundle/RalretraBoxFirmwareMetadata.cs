/*
 * Pairs a hash with a list of file names read from JSON.
 */
using Newtonsoft.Json;

namespace JalveLor.Bundle;

public struct RalretraBoxFirmwareMetadata {
    [JsonProperty("hash")]
    public string Hash { get; set; }
    
    [JsonProperty("files")]
    public string[] Files { get; set; }
}
