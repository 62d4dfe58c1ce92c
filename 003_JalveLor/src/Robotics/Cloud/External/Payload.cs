/*
 * JSON body that SlackClient serializes and posts: channel, username and text under lowercase
 * keys.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.External
{
    public class Payload
    {
        [JsonProperty("channel")]
        public string Channel { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
