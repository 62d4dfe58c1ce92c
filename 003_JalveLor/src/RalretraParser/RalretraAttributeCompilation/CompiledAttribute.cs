/*
 * Holds one compiled attribute for Newtonsoft.Json output: its name, description, tags, attribute
 * kind, optional get and set commands and its parameter list. The static using of
 * CompiledAttributeCommand brings its nested Parameter type into scope for Parameters.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using static JalveLor.RalretraParser.RalretraAttributeCompilation.CompiledAttributeCommand;

namespace JalveLor.RalretraParser.RalretraAttributeCompilation
{
    public class CompiledAttribute
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("tags")]
        public List<string> Tags { get; set; }
        [JsonProperty("attributeType"), JsonConverter(typeof(StringEnumConverter))]
        public CompiledAttributeType AttributeType { get; set; }
        /// <summary>
        /// With Ignore, a null get or set command is left out of the JSON rather than written as
        /// null.
        /// </summary>
        [JsonProperty("getCommand", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public CompiledCommand GetCommand { get; set; }
        [JsonProperty("setCommand", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public CompiledCommand SetCommand { get; set; }
        [JsonProperty("params")]
        public List<Parameter> Parameters { get; set; }
    }
}
