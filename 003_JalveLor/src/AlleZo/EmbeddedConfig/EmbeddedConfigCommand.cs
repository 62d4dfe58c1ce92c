/*
 * One command for the embedded configurator as JSON: description, message type, sub-command, hex
 * payload and an expected hex response, which is omitted when null.
 */
using Newtonsoft.Json;

namespace JalveLor.AlleZo.EmbeddedConfig
{
    public class EmbeddedConfigCommand
    {
        [JsonProperty("desc")]
        public string Description { get; set; }

        [JsonProperty("msgType")]
        public string MessageType { get; set; }

        [JsonProperty("subCmd")]
        public string SubCmd { get; set; }

        [JsonProperty("payload")]
        public string Payload { get; set; }

        [JsonProperty("expectedRsp", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ExpectedResponse { get; set; }
    }
}
