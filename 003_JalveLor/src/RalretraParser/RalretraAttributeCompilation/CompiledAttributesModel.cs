/*
 * Top-level compiled model for Newtonsoft.Json: a version number set to 1 by the constructor, the
 * attribute groups, and a tag list that, unlike Groups, starts null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.RalretraParser.RalretraAttributeCompilation
{
    public class CompiledAttributesModel
    {
        public CompiledAttributesModel()
        {
            Version = 1;
            Groups = new List<CompiledAttributeGroup>();
        }

        [JsonProperty("version")]
        public int Version { get; set; }
        [JsonProperty("groups")]
        public List<CompiledAttributeGroup> Groups { get; set; }
        [JsonProperty("tags")]
        public List<string> Tags { get; set; }
    }
}
