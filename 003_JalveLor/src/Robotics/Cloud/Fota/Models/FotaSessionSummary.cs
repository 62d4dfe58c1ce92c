/*
 * Session summary model without JSON attributes, so Newtonsoft matches keys to property names
 * case-insensitively.
 */
using System;
using System.Collections.Generic;

namespace JalveLor.Robotics.Cloud.Fota.Models;

public class FotaSessionSummary
{
    public Guid SessionId { get; set; }
    public DateTime Started { get; set; }
    public int? Serialnumber { get; set; }
    public FotaSessionSummaryStatus Status { get; set; }
    public string ExistingSoftware { get; set; } = null!;
    public List<string> BundleNames { get; set; } = null!;
    public FotaEnvironment Environment { get; set; }
}
