/*
 * Result for an OrderRequest, posted by EnqueueResponse and parsed by DequeueResponse.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.Configuration;

[JsonObject(MemberSerialization.OptIn)]
public class OrderResponse : Order
{
    /// <summary>
    /// With no parameterless constructor, Json.NET uses this one and matches parameter names to
    /// JSON keys case-insensitively; Client and Log are then set through their setters.
    /// </summary>
    public OrderResponse(int timestamp, OrderRequest request, string serialnumber, string error, bool success)
        : base(timestamp)
    {
        Serialnumber = serialnumber;
        Error = error;
        Success = success;
        Request = request;
    }

    [JsonProperty("serialnumber")] public string Serialnumber { get; private set; }

    [JsonProperty("Success")] public bool Success { get; private set; }

    [JsonProperty("Error")] public string Error { get; private set; }

    [JsonProperty("request")] public OrderRequest Request { get; private set; }

    [JsonProperty("client")] public string Client { get; set; }

    [JsonProperty("log")] public string Log { get; set; }
}
