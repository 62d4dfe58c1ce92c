/*
 * Carries one argument in the JSON shape the server uses: name, type, value, a descriptive value,
 * and an optional node and latest execution time. It is built from a parsed JObject or from a
 * RalretraArgument, with or without a node and a time, and ToJObject serialises it back. For enum
 * types, the key value is stored in place of the dynamic value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalveLor.RalretraParser;

namespace JalveLor.RalretraServer.Json
{
    public class RalretraServerArgumentModel
    {
        /// <summary>
        /// Properties that hold their default value are left out when serialising; ValueAsDynamic
        /// is always written, even when it is null.
        /// </summary>
        [JsonProperty("Name", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string               Name { get; set; } 
        [JsonProperty("LatestExecutionTime", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string               LatestExecutionTime { get; set; } 
        [JsonProperty("Node", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string               Node { get; set; } 
        [JsonProperty("Type", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public RalretraServerTypeModel   Type { get; set; } 
        [JsonProperty("ValueAsDynamic")]
        public object               ValueAsDynamic { get; set; } 
        [JsonProperty("DescriptiveValue", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string               DescriptiveValue { get; set; }

        public RalretraServerArgumentModel()
        {
        }

        /// <summary>
        /// ValueAsDynamic is required and throws RalretraServerParseException when absent; every other
        /// key is optional and stays null.
        /// </summary>
        public RalretraServerArgumentModel(JObject parameterObject)
        {
            if (parameterObject.TryGetValue("ValueAsDynamic", out var value))
                ValueAsDynamic = value.ToObject<object>();
            else
                throw new RalretraServerParseException("Missing ValueAsDynamic when trying to parse a RalretraServerArgumentModel");
            
            if (parameterObject.TryGetValue("DescriptiveValue", out value)) 
                DescriptiveValue = value.Value<string>();
            if (parameterObject.TryGetValue("Name", out value)) 
                Name = value.Value<string>(); 
            // Type must be a JSON object with Name, Type, Postfix and SimpleType, or the type
            // model's constructor fails.
            if (parameterObject.TryGetValue("Type", out value)) 
                Type = new RalretraServerTypeModel(value as JObject);
            if (parameterObject.TryGetValue("LatestExecutionTime", out value)) 
                LatestExecutionTime = value.Value<string>(); 
            if (parameterObject.TryGetValue("Node", out value)) 
                Node = value.Value<string>(); 
        }

        public RalretraServerArgumentModel(RalretraArgument ralretraArgument)
        {
            Type = new RalretraServerTypeModel(ralretraArgument.Type);
            // For enum types, EnumKeyValue is sent in place of ValueAsDynamic.
            ValueAsDynamic = ralretraArgument.Type.IsEnum ? ralretraArgument.EnumKeyValue : ralretraArgument.ValueAsDynamic;
            DescriptiveValue = ralretraArgument.DescriptiveValue;
            Name = ralretraArgument.Name;
        }
        
        /// <summary>
        /// Same as the constructor above, plus the node name and formatted time of the watch result
        /// the argument came from.
        /// </summary>
        public RalretraServerArgumentModel(RalretraArgument ralretraArgument, string time, string nodeName)
        {
            Type = new RalretraServerTypeModel(ralretraArgument.Type);
            Node = nodeName;
            LatestExecutionTime = time;
            ValueAsDynamic = ralretraArgument.Type.IsEnum ? ralretraArgument.EnumKeyValue : ralretraArgument.ValueAsDynamic;
            DescriptiveValue = ralretraArgument.DescriptiveValue;
            Name = ralretraArgument.Name;
        }
        
        public JObject ToJObject()
        {
            // Serialises through the JsonProperty attributes, so null optional properties are left
            // out.
            return JObject.FromObject(this);
        }
        
        /// <summary>
        /// Clones this RalretraServerArgumentModel.
        /// !Including the property of Type!
        /// </summary>
        /// <returns>A cloned RalretraServerArgumentModel</returns>
        public RalretraServerArgumentModel Clone()
        {
            // Node and LatestExecutionTime are not copied, and a null Type stays null.
            return new RalretraServerArgumentModel
            {
                DescriptiveValue = DescriptiveValue,
                Name = Name,
                ValueAsDynamic = ValueAsDynamic,
                Type = Type?.Clone()
            };
        }
    }
}
