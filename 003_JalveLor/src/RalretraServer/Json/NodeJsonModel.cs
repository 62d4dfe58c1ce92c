/*
 * JSON shape of a node: name, integer type, and a StaticId omitted when null.
 */
using Newtonsoft.Json;

namespace JalveLor.RalretraServer.Json;

public class NodeJsonModel
{
    public string Name { get; set; }

    public int Type { get; set; }

    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public byte? StaticId { get; set; }
}
