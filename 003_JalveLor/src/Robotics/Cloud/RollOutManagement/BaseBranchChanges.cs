/*
 * Describes what changed on a base branch as JSON: name and state as old/new pairs, plus
 * environments added or removed. Null members are left out of the output, so a record carries only
 * the parts that changed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using JalveLor.Bundle;

// ReSharper disable once CheckNamespace
namespace JalveLor.Robotics.Cloud.RollOutManagement
{
    public class BaseBranchChanges
    {
        [JsonProperty("oldName", NullValueHandling = NullValueHandling.Ignore)]
        public string OldName { get; set; }

        [JsonProperty("newName", NullValueHandling = NullValueHandling.Ignore)]
        public string NewName { get; set; }

        /// <summary>
        /// The state is written as the enum member name, not its number. The environment lists
        /// below do the same for each item.
        /// </summary>
        [JsonProperty("oldState", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public BundleState? OldState { get; set; }

        [JsonProperty("newState", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public BundleState? NewState { get; set; }

        [JsonProperty("addedEnvironments", NullValueHandling = NullValueHandling.Ignore, ItemConverterType = typeof(StringEnumConverter))]
        public List<EnvironmentType> AddedEnvironments { get; set; }

        [JsonProperty("removedEnvironments", NullValueHandling = NullValueHandling.Ignore, ItemConverterType = typeof(StringEnumConverter))]
        public List<EnvironmentType> RemovedEnvironments { get; set; }
    }
}
