/*
 * Records the changes made to a whitelist group as JSON. Each edited setting is an old/new pair,
 * and each collection edit is a pair of added/removed lists. Every member is dropped from the JSON
 * when null, so a change record names only what was touched.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using JalveLor.Robotics.RollOutManagement.Models;

namespace JalveLor.Robotics.Cloud.RollOutManagement
{
    public class GroupChanges
    {
        [JsonProperty("oldName", NullValueHandling = NullValueHandling.Ignore)]
        public string OldName { get; set; }

        [JsonProperty("newName", NullValueHandling = NullValueHandling.Ignore)]
        public string NewName { get; set; }

        [JsonProperty("oldStart", NullValueHandling = NullValueHandling.Ignore)]
        public int? OldStart { get; set; }

        [JsonProperty("newStart", NullValueHandling = NullValueHandling.Ignore)]
        public int? NewStart { get; set; }

        [JsonProperty("oldStop", NullValueHandling = NullValueHandling.Ignore)]
        public int? OldStop { get; set; }

        [JsonProperty("newStop", NullValueHandling = NullValueHandling.Ignore)]
        public int? NewStop { get; set; }

        /// <summary>
        /// Holds a single value, not an old/new pair. Null means the flag was not part of the
        /// change.
        /// </summary>
        [JsonProperty("isLockedOnState", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsLockedOnState { get; set; }

        /// <summary>
        /// State, device type and device variant are raw integers here, unlike BaseBranchChanges,
        /// where the state is an enum written by name.
        /// </summary>
        [JsonProperty("oldState", NullValueHandling = NullValueHandling.Ignore)]
        public int? OldState { get; set; }

        [JsonProperty("newState", NullValueHandling = NullValueHandling.Ignore)]
        public int? NewState { get; set; }

        [JsonProperty("oldDeviceType", NullValueHandling = NullValueHandling.Ignore)]
        public int? OldDeviceType { get; set; }

        [JsonProperty("newDeviceType", NullValueHandling = NullValueHandling.Ignore)]
        public int? NewDeviceType { get; set; }

        [JsonProperty("oldDeviceVariant", NullValueHandling = NullValueHandling.Ignore)]
        public int? OldDeviceVariant { get; set; }

        [JsonProperty("newDeviceVariant", NullValueHandling = NullValueHandling.Ignore)]
        public int? NewDeviceVariant { get; set; }

        /// <summary>
        /// Like isLockedOnState, this is a single value with no old counterpart.
        /// </summary>
        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Enabled { get; set; }

        /// <summary>
        /// Serial numbers are unsigned 32-bit, the same type as SerialNumber in the mower proxy
        /// models.
        /// </summary>
        [JsonProperty("addedSerialNumbers", NullValueHandling = NullValueHandling.Ignore)]
        public List<uint> AddedSerialNumbers { get; set; }

        [JsonProperty("removedSerialNumbers", NullValueHandling = NullValueHandling.Ignore)]
        public List<uint> RemovedSerialNumbers { get; set; }

        [JsonProperty("addedBundles", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> AddedBundles { get; set; }

        [JsonProperty("removedBundles", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> RemovedBundles { get; set; }

        [JsonProperty("addedPncs", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> AddedPncs { get; set; }

        [JsonProperty("removedPncs", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> RemovedPncs { get; set; }

        /// <summary>
        /// Notes and branches are whole objects, so a removed entry is recorded with its full
        /// content rather than by a key.
        /// </summary>
        [JsonProperty("addedNotes", NullValueHandling = NullValueHandling.Ignore)]
        public List<Note> AddedNotes { get; set; }

        [JsonProperty("removedNotes", NullValueHandling = NullValueHandling.Ignore)]
        public List<Note> RemovedNotes { get; set; }

        [JsonProperty("addedBranches", NullValueHandling = NullValueHandling.Ignore)]
        public List<RolloutBranch> AddedBranches { get; set; }

        [JsonProperty("removedBranches", NullValueHandling = NullValueHandling.Ignore)]
        public List<RolloutBranch> RemovedBranches { get; set; }
    }
}
