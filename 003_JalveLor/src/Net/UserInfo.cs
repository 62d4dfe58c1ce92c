/*
 * Describes a connected client or user and reads it from JSON bodies. Parse accepts either one
 * object or an array of objects and sends both through ParseJObject. That method copies the string
 * fields and flattens the profile object into string pairs. The JsonProperty attributes map the
 * same snake_case names for serializer use, and only those properties are serialized.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalveLor.Net
{
    [JsonObject(MemberSerialization.OptIn)]
    public class UserInfo
    {
        public UserInfo()
        {
        }


        private UserInfo(string clientId, string profileId, string name, string alias, Dictionary<string, string> profile, string address)
        {
            Id = clientId;
            Name = name;
            Alias = alias;
            ProfileId = profileId;
            Profile = profile;
            Address = address;
        }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("ip_address")]
        public string Address { get; set; }

        [JsonProperty("client_id")]
        public string Id { get; set; }

        [JsonProperty("user_id")]
        public string ProfileId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("profile")]
        public IReadOnlyDictionary<string, string> Profile { get; set; }

        public static List<UserInfo> Parse(string body)
        {
            // Blank or whitespace bodies give an empty list rather than an error.
            if (string.IsNullOrWhiteSpace(body))
            {
                return new List<UserInfo>();
            }

            var result = new List<UserInfo>();

            // Only a leading [ selects array parsing; text with leading whitespace goes to the
            // object path.
            if (body.StartsWith("["))
            {
                foreach (var c in JArray.Parse(body))
                {
                    result.Add(ParseJObject(c as JObject));
                }
            }
            else
            {
                result.Add(ParseObject(body));
            }

            return result;
        }

        public override string ToString()
        {
            // Gives an empty string rather than null when there is no alias.
            return Alias ?? "";
        }

        private static UserInfo ParseObject(string body)
        {
            return ParseJObject(JObject.Parse(body));
        }

        private static UserInfo ParseJObject(JObject json)
        {
            var clientId = json["client_id"]?.ToString();
            var profileId = json["user_id"]?.ToString();
            var ip = json["ip_address"]?.ToString();
            var name = json["name"]?.ToString();
            var alias = json["alias"]?.ToString();
            // Profile is never null after parsing; a missing or non-object profile leaves it
            // empty.
            var profile = new Dictionary<string, string>();

            if (json["profile"] is JObject)
            {
                foreach (var kvp in (JObject)json["profile"])
                {
                    // Values are stored as their token text, so a number 5 becomes "5".
                    profile.Add(kvp.Key, kvp.Value.ToString());
                }
            }

            return new UserInfo(clientId, profileId, name, alias, profile, ip);
        }

    }
}
