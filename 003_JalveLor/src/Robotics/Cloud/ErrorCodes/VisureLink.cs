/*
 * Pairs a numeric id with a string Visure id, both supplied when the object is constructed.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.ErrorCodes;

public class VisureLink
{
    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("visureId")]
    public string VisureId { get; set; }
    public VisureLink(int id, string visureId)
    {
        Id = id;
        VisureId = visureId;
    }
}
