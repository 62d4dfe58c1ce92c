using Newtonsoft.Json;

namespace JalveLor.RalretraParser.RalretraAttributeCompilation
{
    /// <summary>
    /// What compiled attributes are grouped by: the list or the complex index type they share.
    /// </summary>
    public class CompiledGroupByProperty
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
