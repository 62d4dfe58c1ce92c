/*
 * Base for remoting orders that hold a Unix timestamp in seconds; DateTime turns it into local
 * time, so 60 is one minute past the epoch, and ToString gives the JSON form.
 */
using System;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.Configuration;

[JsonObject(MemberSerialization.OptIn)]
public abstract class Order
{
    protected static readonly DateTime Epoc = new(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);

    protected Order(int timestamp)
    {
        Timestamp = timestamp;
    }

    public DateTime DateTime => Epoc.AddSeconds(Timestamp).ToLocalTime();

    [JsonProperty("timestamp")] public int Timestamp { get; private set; }

    public override string ToString()
    {
        return JsonConvert.SerializeObject(this);
    }
}
