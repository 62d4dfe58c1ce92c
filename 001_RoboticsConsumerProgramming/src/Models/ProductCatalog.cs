/*
 * JSON shape of the backend catalog: source version, creation time and the device models that
 * CatalogService searches.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Robotics.ConsumerProgramming.Models
{
    public class ProductCatalog
    {
        [JsonPropertyName("createdFromVersion")]
        public string? CreatedFromVersion { get; set; }
        
        [JsonPropertyName("created")] 
        public DateTime Created { get; set; }
        
        /// <summary>
        /// null! only silences nullable warnings, so a body without a models key leaves this null.
        /// </summary>
        [JsonPropertyName("models")]
        public IReadOnlyCollection<DeviceModel> Models { get; set; } = null!;
    }
}
