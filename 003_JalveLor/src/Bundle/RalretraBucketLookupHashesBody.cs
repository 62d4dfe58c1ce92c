using Newtonsoft.Json;
using System.Collections.Generic;

namespace JalveLor.Bundle;

/// <summary>
/// Request body listing file names whose hashes are looked up.
/// </summary>
public struct RalretraBucketLookupHashesBody {

    /// <summary>
    /// A collection of filenames to lookup hashes for.
    /// </summary>
    [JsonProperty("filenames")]
    public IEnumerable<string> FileNames { get; set; }

}
