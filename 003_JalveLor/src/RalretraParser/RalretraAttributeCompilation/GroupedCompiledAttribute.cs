/*
 * Bundles compiled attributes that share one group-by property; the constructor starts Attributes
 * as an empty list so callers can add to it directly.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.RalretraParser.RalretraAttributeCompilation
{
    public class GroupedCompiledAttribute
    {
        public GroupedCompiledAttribute()
        {
            Attributes = new List<CompiledAttribute>();
        }
        [JsonProperty("groupBy")]
        public CompiledGroupByProperty GroupBy { get; set; }
        [JsonProperty("attributes")]
        public List<CompiledAttribute> Attributes { get; set; }
    }
}
