using System;
using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser.Json
{
    /// <summary>
    /// The login levels an operation of a version 2 attribute needs.
    /// </summary>
    public class IntermediateRalretraAttributeV2CommandProtocol
    {
        [JsonPropertyName("loginLevels")]
        public string[] LoginLevels { get; set; } = Array.Empty<string>();
    }
}
