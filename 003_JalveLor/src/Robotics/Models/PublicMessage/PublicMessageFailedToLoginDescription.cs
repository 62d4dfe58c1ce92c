/*
 * JSON shapes for the failed-login description; the JSON field "node" fills NodeInfo.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.PublicMessage
{
    public class PublicMessageFailedToLoginDescription
    {
        public string Level { get; set; }

        [JsonProperty("node")]
        public NodeInfo NodeInfo { get; set; }
    }

    public class NodeInfo
    {
        public int NodeType { get; set; }

        public string NodeName { get; set; }
    }
}
