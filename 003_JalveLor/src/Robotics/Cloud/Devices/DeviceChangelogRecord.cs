/*
 * Data shapes for one device changelog entry read from JSON: each record names a device record, a
 * change time and the attribute and fingerprint key/value maps before and after the change.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Converters;

namespace JalveLor.Robotics.Cloud.Devices
{
    public class ChangelogChanges
    {
        [JsonProperty("attributes")]
        public Dictionary<string, string> Attributes { get; set; }

        [JsonProperty("fingerprint")]
        public Dictionary<string, string> Fingerprint { get; set; }
    }

    public class DeviceChangelogRecord
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("deviceRecordId")]
        public string DeviceRecordId { get; set; }

        /// <summary>
        /// UnixDateTimeConverter maps a JSON number of seconds since the Unix epoch to a DateTime
        /// and back.
        /// </summary>
        [JsonProperty("changedDate")]
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime ChangedDate { get; set; }

        [JsonProperty("changesFrom")]
        public ChangelogChanges ChangesFrom { get; set; }

        [JsonProperty("changesTo")]
        public ChangelogChanges ChangesTo { get; set; }

        [JsonProperty("partition")]
        public string Partition { get; set; }
    }
}
