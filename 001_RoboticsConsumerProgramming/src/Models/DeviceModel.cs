using System.Text.Json.Serialization;
using Robotics.ConsumerProgramming.Enums;

namespace Robotics.ConsumerProgramming.Models
{
    /// <summary>
    /// One model of the product catalog: the type and variant a mower reports, its media group and
    /// its brand and model names.
    /// </summary>
    public class DeviceModel
    {
        [JsonPropertyName("deviceType")]
        public int DeviceType { get; set; }

        [JsonPropertyName("deviceVariant")]
        public int DeviceVariant { get; set; }

        [JsonPropertyName("mediaGroupIndex")]
        public int MediaGroupIndex { get; set; }

        [JsonPropertyName("brand")]
        public Brand Brand { get; set; }

        [JsonPropertyName("model")]
        public string? Model { get; set; }
    }
}
