/*
 * One changelog entry for a base branch, as JSON: who changed which branch and when, the kind of
 * change, and the details in BaseBranchChanges.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

// ReSharper disable once CheckNamespace
namespace JalveLor.Robotics.Cloud.RollOutManagement
{
    public class WhiteListBaseBranchChangelogItem
    {
        [JsonProperty("id")] public string Id { get; set; }

        [JsonProperty("baseBranchId")] public string BaseBranchId { get; set; }

        [JsonProperty("branchName")] public string BranchName { get; set; }

        /// <summary>
        /// Written as a Unix timestamp in seconds rather than as a date string.
        /// </summary>
        [JsonProperty("changedDate")]
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime ChangedDate { get; set; }

        [JsonProperty("changedBy")] public string ChangedBy { get; set; }

        [JsonProperty("changelogType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public RollOutChangelogType ChangelogType { get; set; }

        [JsonProperty("changes")] public BaseBranchChanges Changes { get; set; }
    }
}
