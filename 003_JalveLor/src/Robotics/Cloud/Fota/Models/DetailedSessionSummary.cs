/*
 * JSON model for one firmware session in the detailed summary list, with camel-case keys and the
 * environment as an enum name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalveLor.Robotics.Cloud.Fota.Models;

public class DetailedSessionSummary
{
    [JsonProperty("sessionId")]
    public Guid SessionId { get; set; }

    /// <summary>
    /// Read and written as the enum member's name text, not its number.
    /// </summary>
    [JsonProperty("environment")]
    [JsonConverter(typeof(StringEnumConverter))]
    public FotaEnvironment Environment { get; set; }

    [JsonProperty("started")]
    public DateTime Started { get; set; }

    [JsonProperty("serialNumber")]
    public int SerialNumber { get; set; }

    [JsonProperty("existingSoftware")]
    public string ExistingSoftware { get; set; } = null!;

    [JsonProperty("statusSummary")]
    public SessionSummaryStatus StatusSummary { get; set; } = null!;

    [JsonProperty("bundleNames")]
    public List<string> BundleNames { get; set; } = null!;
}
