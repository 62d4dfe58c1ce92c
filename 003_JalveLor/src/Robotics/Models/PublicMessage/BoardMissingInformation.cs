using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.PublicMessage
{
    /// <summary>
    /// Board types are parsed as System.Version values.
    /// </summary>
    public class BoardMissingInformation : NodeMissingInformation
    {
        /// <summary>
        /// All boards of which not all instances were observed
        /// </summary>
        [JsonProperty("boards")]
        public List<Version> BoardTypes { get; set; }

        public string BoardTypesAsString
        {
            get
            {
                // Throws if BoardTypes is null. An empty list gives an empty string.
                return string.Join(", ", BoardTypes);
            }
        }
    }
}
