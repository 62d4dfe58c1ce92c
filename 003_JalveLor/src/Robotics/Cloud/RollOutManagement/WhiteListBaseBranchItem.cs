/*
 * Immutable JSON record that ties a rollout branch to a list of environments.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using JalveLor.Robotics.RollOutManagement.Models;

namespace JalveLor.Robotics.Cloud.RollOutManagement
{
    public class WhiteListBaseBranchItem
    {
        /// <summary>
        /// Json.NET fills the get-only properties through this constructor, whose parameter names
        /// match them.
        /// </summary>
        public WhiteListBaseBranchItem(string id, RolloutBranch branch, List<EnvironmentType> environments)
        {
            Id = id;
            Branch = branch;
            Environments = environments;
        }

        /// <summary>
        /// Required.Always makes deserialization fail when a property is absent or null.
        /// </summary>
        [JsonProperty("id", Required = Required.Always)]
        public string Id { get; }

        [JsonProperty("branch", Required = Required.Always)]
        public RolloutBranch Branch { get; }

        [JsonProperty("environments", Required = Required.Always, ItemConverterType = typeof (Newtonsoft.Json.Converters.StringEnumConverter))]
        public List<EnvironmentType> Environments { get; }
    }
}
