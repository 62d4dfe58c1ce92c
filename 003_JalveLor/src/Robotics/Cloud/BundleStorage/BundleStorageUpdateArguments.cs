using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.BundleStorage;

/// <summary>
/// Changes to one bundle; fields left null are not sent and stay as they are.
/// </summary>
public class BundleStorageUpdateArguments
{
    [JsonProperty("tags", NullValueHandling = NullValueHandling.Ignore)]
    public List<string> Tags { get; set; }

    [JsonProperty("releasenotes", NullValueHandling = NullValueHandling.Ignore)]
    public string ReleaseNotes { get; set; }

    [JsonProperty("state", NullValueHandling = NullValueHandling.Ignore)]
    public string NewState { get; set; }
}
