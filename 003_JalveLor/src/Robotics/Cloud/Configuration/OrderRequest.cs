/*
 * Configuration request read back from the remoting service; Json.NET creates it with the
 * parameterless constructor and then fills the private setters through their JsonProperty
 * attributes.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.Configuration;

[JsonObject(MemberSerialization.OptIn)]
public class OrderRequest : Order
{
    public OrderRequest(string id, int timestamp, string articleNumber, string source, int timeout,
        string serialNumber = null)
        : base(timestamp)
    {
        ArticleNumber = articleNumber;
        Timeout = timeout;
        Source = source;
        Id = id;
        SerialNumber = serialNumber;
    }

    public OrderRequest() : base(0)
    {
    }

    [JsonProperty("id")] public string Id { get; private set; }

    [JsonProperty("serialNumber")] public string SerialNumber { get; private set; }

    [JsonProperty("articleNumber")] public string ArticleNumber { get; private set; }

    /// <summary>
    /// Serialized as "ttl", while EnqueueRequest builds its own JSON with a "timeout" key.
    /// </summary>
    [JsonProperty("ttl")] public int Timeout { get; private set; }

    [JsonProperty("source")] public string Source { get; private set; }
}
