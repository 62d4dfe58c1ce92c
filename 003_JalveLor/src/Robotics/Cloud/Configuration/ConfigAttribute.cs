/*
 * Represents one attribute of a configured instance, serialized as name, family, values and an
 * optional index, and turns it into call text. Convert builds it from a parsed attribute.
 * CompileGetter and CompileSetter both go through Compile, which writes "Family.PrefixName(...)"
 * and lists parameters only for the setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics.Cloud.Configuration
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ConfigAttribute
    {
        [JsonProperty("name", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("family")]
        public string Family { get; set; }

        [JsonProperty("values", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<ConfigAttributeValue> Values { get; set; }
        
        [JsonProperty("index", NullValueHandling = NullValueHandling.Ignore)]
        public string Index { get; set; }

        /// <summary>
        /// Dot-joined key, e.g. Family "Motor" and Name "Speed" give "Motor.Speed"; it is not
        /// serialized because the class opts in and this has no JsonProperty.
        /// </summary>
        public string Id => Family + "." + Name;

        [JsonIgnore] 
        public bool UseGetter { get; set; }

        /// <summary>
        /// Each value keeps a cloned RalretraArgument so later edits to the config do not change the
        /// parsed source attribute.
        /// </summary>
        public static ConfigAttribute Convert(RalretraAttribute ralretraAttribute)
        {
            return new ConfigAttribute
            {
                Family = ralretraAttribute.Family,
                Name = ralretraAttribute.Name,
                Index = ralretraAttribute.IndexParameter?.ValueAsString,
                Values = ralretraAttribute.Parameters.Values.Select(arg => new ConfigAttributeValue
                {
                    Value = arg.ValueAsString,
                    Parameter = arg.Name,
                    RalretraArgument = arg.CloneArgument()
                }).ToList()
            };
        }

        public string CompileGetter()
        {
            return Compile("Get", false);
        }

        public string CompileSetter()
        {
            return Compile("Set", true);
        }

        private string Compile(string prefix, bool includeParameters)
        {
            var attr = new System.Text.StringBuilder($"{Family}.{prefix}{Name}(");
            // Only the setter reads Values, so a getter compiles even when Values is null or
            // empty; a setter with empty Values yields "Motor.SetSpeed()".
            if (includeParameters)
            {
                for (var i = 0; i < Values.Count; i++)
                {
                    var value = Values[i];
                    attr.Append($"{value.Parameter}:{value.Value}");

                    // The separator goes only between items: values (rpm,100),(dir,1) give
                    // "Motor.SetSpeed(rpm:100, dir:1)".
                    if (i < Values.Count - 1)
                        attr.Append(", ");
                }
            }

            attr.Append(")");
            return attr.ToString();
        }
    }
}
