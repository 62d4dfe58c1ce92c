using Newtonsoft.Json;
using System;
using JalveLor.Robotics.Cloud.Configuration;

namespace JalveLor.Robotics.Cloud.MowerSettings
{
    /// <summary>
    /// Shape of one stored config; Id and CreationDate are filled in by the server when it is
    /// posted.
    /// </summary>
    public class MowerSettingsConfig
    {
        /// <summary>
        /// Config id generated when settings config stored for a mower.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// A name that can be given when creating a config packet.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// DateTime of when config settings was created.
        /// </summary>
        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Serial number of mower that settings config will be used for.
        /// </summary>
        [JsonProperty("serialNumber")]
        public int SerialNumber { get; set; }

        /// <summary>
        /// The configuration values.
        /// </summary>
        [JsonProperty("data")]
        public DeviceConfiguration Data { get; set; }
    }
}
