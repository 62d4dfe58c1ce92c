using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// State machine attribute (name-param) descriptor
    /// </summary>
    public class RalretraStateMachineAttribute
    {
        /// <summary>
        /// State machine attribute family.
        /// </summary>
        [JsonPropertyName("family")]
        public string Family { get; set; } = null!;

        /// <summary>
        /// State machine attribute name.
        /// </summary>
        [JsonPropertyName("name")]
        public string Name { get; set; } = null!;

        /// <summary>
        /// State machine attribute param.
        /// </summary>
        [JsonPropertyName("param")]
        public string Param { get; set; } = null!;
    }
}
