using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.LandelioCare
{
    /// <summary>
    ///  ServiceLevel is the main class here. It contains all the information about a specific service level (also: warranty, contract, lease).
    /// </summary>
    public class ServiceLevel
    {
        /// <summary>
        /// JSON:API-style envelope with type, id, attributes and relationships.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("attributes")]
        public ServiceLevelAttributes Attributes { get; set; }

        [JsonProperty("relationships")]
        public ServiceLevelRelationships Relationships { get; set; }

        /// <summary>
        /// Null when the response carries no details object.
        /// </summary>
        [JsonProperty("details")]
        public ServiceLevelDetails Details { get; set; }
    }
}
