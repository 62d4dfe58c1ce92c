/*
 * Status breakdown nested under statusSummary, with each of its five statuses read and written as
 * enum names. The FOTA bundle status type is reused for the charging station.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalveLor.Robotics.Cloud.Fota.Models;

public class SessionSummaryStatus
{
    [JsonConverter(typeof(StringEnumConverter))]
    public MetaStatus MetaStatus { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public FotaBundleStatus FotaStatus { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public FotaBundleStatus ChargingStationFotaStatus { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public LonaBundleStatus LonaStatus { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public MowerCycleBundleStatus MowerCycleStatus { get; set; }
}
