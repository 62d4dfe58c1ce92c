/*
 * Gives the JSON form of a whitelist group, which RollOutManagementExtensions maps to and from
 * WhiteListGroupItem. Environment, type and state are kept here as raw text and numbers, and
 * become enums only during that mapping.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using JalveLor.Robotics.RollOutManagement.Models;

namespace JalveLor.Robotics.Cloud.RollOutManagement.Internal
{
    internal class WhiteListGroupItemInternal
    {
        /// <summary>
        /// Only the fields for the group's own type are filled: serial numbers, notes and flags for
        /// serial-number groups, pncs for product-number groups, and start and stop for date-range
        /// groups. Null ones are left out of the JSON.
        /// </summary>
        [JsonProperty("serialNumbers", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<uint> SerialNumbers { get; set; }

        [JsonProperty("pncs", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<string> ProductNumbers { get; set; }

        [JsonProperty("start", NullValueHandling = NullValueHandling.Ignore)]
        public int? DateRangeStart { get; set; }

        [JsonProperty("stop", NullValueHandling = NullValueHandling.Ignore)]
        public int? DateRangeStop { get; set; }

        [JsonProperty("notes", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<Note> Notes { get; set; }

        [JsonProperty("containsGeneratedSerialNumbers", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ContainsGeneratedSerialNumbers { get; set; }

        [JsonProperty("manuallyEnteredSerialNumbers", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<uint> ManuallyEnteredSerialNumbers { get; set; }

        /// <summary>
        /// The properties from here down are internal, but JsonProperty still makes Json.NET read
        /// and write them. Those without NullValueHandling.Ignore are written even when null.
        /// </summary>
        [JsonProperty("isLockedOnState")]
        internal bool IsLockedOnState { get; set; }

        [JsonProperty("state", NullValueHandling = NullValueHandling.Ignore)]
        internal int? BundleState { get; set; }

        [JsonProperty("deviceType", NullValueHandling = NullValueHandling.Ignore)]
        internal int? DeviceType { get; set; }

        [JsonProperty("deviceVariant", NullValueHandling = NullValueHandling.Ignore)]
        internal int? DeviceVariant { get; set; }

        [JsonProperty("name")]
        internal string Name { get; set; }

        [JsonProperty("id")]
        internal string Id { get; set; }

        [JsonProperty("enabled")]
        internal bool Enabled { get; set; }

        [JsonProperty("bundles")]
        internal IEnumerable<string> Bundles { get; set; }

        [JsonProperty("branches")]
        internal IEnumerable<RolloutBranch> Branches { get; set; }

        [JsonProperty("environment")]
        internal string Environment { get; set; }

        [JsonProperty("type")]
        internal string GroupType { get; set; }
    }
}
