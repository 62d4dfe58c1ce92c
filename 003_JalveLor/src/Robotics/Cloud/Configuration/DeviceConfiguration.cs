/*
 * Declares the JSON names and omission rules for device configuration fields; FindAsync
 * deserializes service responses into this type, and DataCollectorDeviceConfiguration copies these
 * fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using JalveLor.Format;

namespace JalveLor.Robotics.Cloud.Configuration;

/// <summary>
/// Fields of a device configuration as exchanged with the configuration service, on top of
/// JalveLorConfig.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class DeviceConfiguration : JalveLorConfig
{
    [JsonProperty("articleNumber")] public string ArticleNumber { get; set; }

    [JsonProperty("deviceMap", NullValueHandling = NullValueHandling.Ignore)]
    public string[] DeviceMap { get; set; }

    [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
    public string Type { get; set; }

    /// <summary>
    /// Null and default values are omitted, so an unset group does not appear in the JSON.
    /// </summary>
    [JsonProperty("deviceGroup", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public int? DeviceGroup { get; set; }

    /// <summary>
    /// Non-nullable ints such as deviceType, deviceVariant and revision are always written, 0
    /// included, since null handling cannot drop them.
    /// </summary>
    [JsonProperty("deviceType")] public int DeviceType { get; set; }

    [JsonProperty("nodes")] public List<ConfigNode> Nodes { get; set; }

    [JsonProperty("deviceVariant")] public int DeviceVariant { get; set; }

    [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
    public string Version { get; set; }

    [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
    public string Id { get; set; }

    [JsonProperty("revision", NullValueHandling = NullValueHandling.Ignore)]
    public int Revision { get; set; }
}
