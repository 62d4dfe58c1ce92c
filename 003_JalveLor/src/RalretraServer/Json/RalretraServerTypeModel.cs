/*
 * Describes an argument's type for the server's JSON: a name, type text, a postfix and a
 * simple-type enum written by its name. It is built from a JObject or from a parsed
 * RalretraTypeElement, or copied with Clone.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using JalveLor.RalretraParser;

namespace JalveLor.RalretraServer.Json
{
    public class RalretraServerTypeModel
    {
        [JsonProperty("Name")]
        public string Name { get; set; }
        
        [JsonProperty("Type")]
        public string Type { get; set; }

        [JsonProperty("Postfix")]
        public string Postfix { get; set; }
        
        [JsonProperty("SimpleType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public RalretraSimpleType SimpleType { get; set; }

        public RalretraServerTypeModel() {}
        
        /// <summary>
        /// All four keys are required: a missing key makes GetValue return null and the call after
        /// it fail, and an unknown SimpleType name raises RalretraServerParseException.
        /// </summary>
        public RalretraServerTypeModel(JObject jsonObject)
        {
            Name = jsonObject.GetValue("Name").Value<string>();
            Type = jsonObject.GetValue("Type").Value<string>();
            Postfix = jsonObject.GetValue("Postfix").Value<string>();

            var simpleTypeString = jsonObject.GetValue("SimpleType").Value<string>();
            
            // Enum.TryParse here is case-sensitive and also accepts numeric strings, even ones
            // that match no defined member.
            if (Enum.TryParse(simpleTypeString, out RalretraSimpleType simpleType))
            {
                SimpleType = simpleType;
            }
            else
            {
                throw new RalretraServerParseException("Failed to parse "+ simpleTypeString +" to enum RalretraSimpleType");
            }
        }
        
        public RalretraServerTypeModel(RalretraTypeElement ralretraArgumentType)
        {
            Name = ralretraArgumentType.Name;
            Type = ralretraArgumentType.Type;
            Postfix = ralretraArgumentType.Postfix;
            SimpleType = ralretraArgumentType.SimpleType;
        }

        /// <summary>
        /// Clones this RalretraServerTypeModel.
        /// </summary>
        /// <returns>A cloned RalretraServerTypeModel</returns>
        public RalretraServerTypeModel Clone()
        {
            // All members are strings or an enum, so the copy shares nothing mutable with the
            // original.
            return new RalretraServerTypeModel
            {
                Name = Name,
                Type = Type,
                Postfix = Postfix,
                SimpleType = SimpleType
            };
        }
    }
}
