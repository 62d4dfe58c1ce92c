/*
 * Groups compiled attributes under one family name, keeping plain attributes, actions and grouped
 * attributes in separate lists; actions reuse the CompiledAttribute shape.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.RalretraParser.RalretraAttributeCompilation
{
    public class CompiledAttributeGroup
    {
        /// <summary>
        /// The lists start empty, so callers can add to them at once, and JSON that lacks one of
        /// these keys still leaves an empty list, not null.
        /// </summary>
        public CompiledAttributeGroup()
        {
            Attributes = new List<CompiledAttribute>();
            Actions = new List<CompiledAttribute>();
            GroupedAttributes = new List<GroupedCompiledAttribute>();
        }

        [JsonProperty("family")]
        public string Family { get; set; }
        [JsonProperty("attributes")]
        public List<CompiledAttribute> Attributes { get; set; }
        [JsonProperty("actions")]
        public List<CompiledAttribute> Actions  { get; set; }
        [JsonProperty("groupedAttributes")]
        public List<GroupedCompiledAttribute> GroupedAttributes { get; set; }
    }
}
