/*
 * Plain data shapes for mower ownership: an access record that pairs an email with a serial
 * number, a group with JSON-mapped fields, and a mower entry with an optional comment and expiry.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.MowerOwnership
{
    /// <summary>
    /// This class and MowerOwnershipMowerModel set no JsonProperty names, so Newtonsoft.Json maps
    /// them by their C# property names.
    /// </summary>
    public class MowerOwnerShipAccessModel
    {
        public string Email { get; set; }
        public int SerialNumber { get; set; }
        public bool HasAccess { get; set; }

    }

    public class MowerOwnershipGroupModel
    {
        [JsonProperty("id")] public Guid Id { get; set; }

        /// <summary>
        /// GroupName is read from and written to the JSON key "name", not "groupName".
        /// </summary>
        [JsonProperty("name")] public string GroupName { get; set; }
        [JsonProperty("locked")] public bool Locked { get; set; }

        [JsonProperty("teamIds")] public List<Guid> TeamIds { get; set; }

        [JsonProperty("serialNumbers")] public List<int> SerialNumbers { get; set; }

        [JsonProperty("isUserGroup")] public bool IsUserGroup { get; set; }
    }

    public class MowerOwnershipMowerModel
    {
        public int SerialNumber { get; set; }
        public string? Comment { get; set; }

        public DateTime? ExpiryDate { get; set; }
    }
}
