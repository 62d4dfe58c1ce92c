/*
 * Abstract JSON model shared by the date, serial-number and product-number groups. Whitelist
 * matching uses Bundles as the allowed bundle ids. When IsLockedOnState is set and the state is
 * allowed for the Environment, bundles are chosen by state instead.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using JalveLor.Bundle;
using JalveLor.Robotics.Cloud.RollOutManagement;

namespace JalveLor.Robotics.RollOutManagement.Models
{
    public abstract class RollOutGroup
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("environment")]
        [JsonConverter(typeof(StringEnumConverter))]
        public EnvironmentType Environment { get; set; }

        [JsonProperty("bundles")]
        public List<string> Bundles { get; set; }

        [JsonProperty("assignedBundles")]
        public List<RolloutAssignedBundle> AssignedBundles { get; set; }

        [JsonProperty("branches")]
        public List<RolloutBranch> Branches { get; set; }

        [JsonProperty("isLockedOnState")]
        public bool IsLockedOnState { get; set; }

        /// <summary>
        /// Unlike Environment, this property has no StringEnumConverter, so Json.NET's default enum
        /// handling applies.
        /// </summary>
        [JsonProperty("state")]
        public BundleState? BundleState { get; set; }
    }
}
