using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.Configuration
{
    /// <summary>
    /// One named instance inside a device configuration together with its attribute list.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ConfigNode
    {
        /// <summary>
        /// Name of instance.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Type of instance.
        /// </summary>
        [JsonProperty("type")]
        public int Type { get; set; }

        /// <summary>
        /// Filename of the .ralretra-file the instance was declared in.
        /// </summary>
        [JsonProperty("ralretraDefinitionFile", NullValueHandling = NullValueHandling.Ignore)]
        public string RalretraDefinitionFile { get; set; }

        [JsonProperty("attributes")]
        public List<ConfigAttribute> Attributes { get; set; }

        /// <summary>
        /// Deep copy of the serializable state only: RalretraArgument and UseGetter are not copied, so a
        /// clone cannot compile anything that depends on them. Null Attributes or Values stay null
        /// instead of becoming empty lists.
        /// </summary>
        internal ConfigNode Clone()
        {
            return new ConfigNode
            {
                Name = Name,
                Type = Type,
                RalretraDefinitionFile = RalretraDefinitionFile,
                Attributes = Attributes?.Select(att => new ConfigAttribute
                {
                    Family = att.Family,
                    Name = att.Name,
                    Index = att.Index,
                    Values = att.Values?.Select(val => new ConfigAttributeValue
                    {
                        Parameter = val.Parameter,
                        Value = val.Value
                    }).ToList()
                }).ToList()
            };
        }
    }
}
