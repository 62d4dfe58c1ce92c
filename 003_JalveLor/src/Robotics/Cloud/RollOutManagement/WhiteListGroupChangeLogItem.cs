/*
 * One changelog entry for a whitelist group, as JSON: which group, when and by whom, in which
 * environment, the kind of change, and the field-level details in GroupChanges.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace JalveLor.Robotics.Cloud.RollOutManagement
{
    public class WhiteListGroupChangeLogItem
    {
        [JsonProperty("id")] public string Id { get; set; }

        [JsonProperty("groupId")] public string GroupId { get; set; }

        [JsonProperty("groupName")] public string GroupName { get; set; }

        /// <summary>
        /// Written as Unix seconds. The environment and changelog type below are written as enum
        /// names.
        /// </summary>
        [JsonProperty("changedDate")]
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime ChangedDate { get; set; }

        [JsonProperty("changedBy")] public string ChangedBy { get; set; }

        [JsonProperty("environment")]
        [JsonConverter(typeof(StringEnumConverter))]
        public EnvironmentType Environment { get; set; }

        [JsonProperty("changelogType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public RollOutChangelogType ChangelogType { get; set; }

        [JsonProperty("changes")] public GroupChanges Changes { get; set; }
    }
}
