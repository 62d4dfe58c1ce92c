/*
 * Json.NET converter that writes a PartCollection as an object with added and removed arrays. It
 * reads the collection back by replaying those arrays through Add and then Remove, so the
 * collection's matching rules apply on load. A part listed in both arrays is added and then
 * cancelled, so it ends up in neither list.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalveLor.Cpms
{
    public class PartCollectionJsonConverter : JsonConverter
    {
        public override bool CanRead => true;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var collection = (PartCollection)value;
            // Each Part is serialized through its JSON attributes, so only tags, fingerprint and
            // state are written.
            var jObject = new JObject
            {
                { "added", JArray.FromObject(collection.Added) },
                { "removed", JArray.FromObject(collection.Removed) }
            };

            jObject.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var result = new PartCollection();

            // A root that is not an object, including a null token, gives an empty collection.
            var jObject = JToken.ReadFrom(reader) as JObject;
            if (jObject != null && jObject.ContainsKey("added") && jObject["added"].Type == JTokenType.Array)
            {
                foreach (var jToken in (JArray)jObject["added"]!)
                {
                    // Array elements that are not objects are skipped instead of failing the read.
                    if (jToken.Type != JTokenType.Object)
                        continue;

                    // Duplicates inside the array collapse into one entry because Add skips parts
                    // that already match.
                    result.Add(((JObject)jToken).ToObject<Part>());
                }
            }

            // Removals are replayed after all adds, so a removed entry can cancel an add from the
            // first array.
            if (jObject != null && jObject.ContainsKey("removed") && jObject["removed"].Type == JTokenType.Array)
            {
                foreach (var jToken in (JArray)jObject["removed"]!)
                {
                    if (jToken.Type != JTokenType.Object)
                        continue;

                    result.Remove(((JObject)jToken).ToObject<Part>());
                }
            }

            return result;
        }

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(PartCollection));
        }
    }
}
