/*
 * Binds the JSON keys id and value to properties, and the id may be null.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.RollOutManagement;

public class Note
{
    [JsonProperty("id")]
    public string? Id { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }
}
