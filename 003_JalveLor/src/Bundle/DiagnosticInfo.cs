/*
 * Serializable description of a diagnostic test: its type, its expected length in minutes, whether
 * tools or disassembly are needed, and free text, all under camelCase JSON keys.
 */
using Newtonsoft.Json;

namespace JalveLor.Bundle
{
    public class DiagnosticInfo
    {
        [JsonProperty("diagnosticType")]
        public string DiagnosticType { get; set; }
        [JsonProperty("testDurationInMinutes")]
        public int TestDurationInMinutes { get; set; }
        [JsonProperty("toolsNeeded")]
        public bool ToolsNeeded { get; set; }
        [JsonProperty("disassemblyNeeded")]
        public bool DisassemblyNeeded { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
