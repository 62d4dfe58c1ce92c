using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalveLor.RalretraParser.RalretraAttributeCompilation
{
    /// <summary>
    /// Reads a T whose concrete class Create picks from the JSON object, then fills it from that
    /// object. Writing is left to the serializer.
    /// </summary>
    public abstract class JsonCreationConverter<T> : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var jsonObject = JObject.Load(reader);
            var target = Create(objectType, jsonObject);
            serializer.Populate(jsonObject.CreateReader(), target);
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException($"{GetType().Name} only reads");
        }

        protected abstract T Create(Type objectType, JObject jsonObject);
    }
}
