/*
 * JSON body for applying tags, release notes or a new state to several bundles at once; tags,
 * releasenotes and state are left out when null, while bundleIds is always written.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.BundleStorage;

public class BundleStorageBatchUpdateArguments
{
    [JsonProperty("bundleIds")]
    public List<string> BundleIds { get; set; }

    [JsonProperty("tags", NullValueHandling = NullValueHandling.Ignore)]
    public List<string> Tags { get; private set; }

    [JsonProperty("releasenotes", NullValueHandling = NullValueHandling.Ignore)]
    public string ReleaseNotes { get; set; }

    [JsonProperty("state", NullValueHandling = NullValueHandling.Ignore)]
    public string NewState { get; set; }
}
