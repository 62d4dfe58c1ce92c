/*
 * Describes one transition for System.Text.Json: trigger, source and target state, condition and
 * action, each under a lowercase JSON name. FromDescriptive and ToDescriptive have no name
 * attribute, so they use their property names. Every property starts null.
 */
using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser
{
    public class Transition
    {
        [JsonPropertyName("trigger")]
        public string Trigger { get; set; } = null;
        [JsonPropertyName("from")]
        public string From { get; set; } = null;
        public string FromDescriptive { get; set; } = null;
        [JsonPropertyName("to")]
        public string To { get; set; } = null;
        public string ToDescriptive { get; set; } = null;
        [JsonPropertyName("condition")]
        public string Condition { get; set; } = null;
        [JsonPropertyName("action")]
        public string Action { get; set; } = null;
    }
}
