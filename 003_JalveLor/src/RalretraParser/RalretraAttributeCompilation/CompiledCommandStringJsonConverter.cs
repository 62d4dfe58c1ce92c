/*
 * Lets a CompiledCommand be written and read as a plain JSON string, using the explicit
 * conversions between CompiledCommand and string in both directions.
 */
using Newtonsoft.Json;
using System;

namespace JalveLor.RalretraParser.RalretraAttributeCompilation
{
    public class CompiledCommandStringJsonConverter : JsonConverter<CompiledCommand>
    {
        public override void WriteJson(JsonWriter writer, CompiledCommand value, JsonSerializer serializer)
        {
            writer.WriteValue((string)value);
        }

        public override CompiledCommand ReadJson(JsonReader reader, Type objectType, CompiledCommand existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A token that is not a string reaches the cast as null.
            return (CompiledCommand)(reader.Value as string);
        }
    }
}
