/*
 * Holds a group name and its mower entries, mapped to the JSON keys "name" and "mowers".
 */
using Newtonsoft.Json;
using System.Collections.Generic;
namespace JalveLor.Robotics.Cloud.MowerOwnership
{
    public class MinimalMowerGroup
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("mowers")]
        public List<MowerOwnershipMowerModel> Mowers { get; set; }
    }
}
