/*
 * Mirrors the top-level sections of a definition file for System.Text.Json. A section missing from
 * the JSON leaves its property null rather than an empty array, so the minimal Seltedor definition
 * fills only Methods.
 */
using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser.Json
{
    /// <summary>
    /// A RALRETRA definition file as read by Parser. Every section may be missing.
    /// </summary>
    public class RalretraModelJson
    {
        [JsonPropertyName("header")]
        public RalretraHeader Header { get; set; }

        [JsonPropertyName("types")]
        public RalretraTypeElementJson[] Types { get; set; }

        [JsonPropertyName("methods")]
        public RalretraElementJson[] Methods { get; set; }

        [JsonPropertyName("events")]
        public RalretraEventJson[] Events { get; set; }

        [JsonPropertyName("attributeLists")]
        public RalretraAttributeList[] AttributeLists { get; set; }

        /// <summary>
        /// Version 2 lists and attributes come in sections of their own, so one file can carry both
        /// the version 1 and the version 2 forms.
        /// </summary>
        [JsonPropertyName("listsV2")]
        public RalretraAttributeListV2[] ListsV2 { get; set; }

        [JsonPropertyName("attributes")]
        public RalretraAttributeJson[] Attributes { get; set; }

        [JsonPropertyName("attributesV2")]
        public RalretraAttributeJsonV2[] AttributesV2 { get; set; }

        [JsonPropertyName("actions")]
        public RalretraAction[] Actions { get; set; }

        [JsonPropertyName("documentations")]
        public RalretraDocumentation[] Documentations { get; set; }

        [JsonPropertyName("stateMachines")]
        public RalretraStateMachine[] StateMachines { get; set; }

        [JsonPropertyName("logStrings")]
        public RalretraLogStringJson[] LogStrings { get; set; }
    }

    /// <summary>
    /// A device log format string and the id the device logs it under.
    /// </summary>
    public class RalretraLogStringJson
    {
        /// <summary>
        /// Kept as text, whatever form the id takes in the file.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("text")]
        public string Text { get; set; }
    }
}
