using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser.Json
{
    /// <summary>
    /// The read or write operation of a version 2 attribute: {"command": {"family": .., "name": ..}}.
    /// </summary>
    public class IntermediateNestedCommand
    {
        [JsonPropertyName("command")]
        public IntermediateFamilyAndName Command { get; set; }
    }
}
