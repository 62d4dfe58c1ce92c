/*
 * A node in embedded-configurator JSON: its name, numeric type, RALRETRA definition file and the
 * ordered commands built for it.
 */
using Newtonsoft.Json;

namespace JalveLor.AlleZo.EmbeddedConfig
{
    public class EmbeddedConfigNode
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("ralretraDefinitionFile")]
        public string RalretraDefinitionFile { get; set; }

        [JsonProperty("commands")]
        public EmbeddedConfigCommand[] Commands { get; set; }
    }
}
