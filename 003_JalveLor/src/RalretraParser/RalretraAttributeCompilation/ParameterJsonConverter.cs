/*
 * Picks which concrete Parameter class to instantiate while reading JSON. A string-valued "type"
 * gives a simple-type parameter, and any other token kind gives a complex one. A missing "type"
 * throws.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalveLor.RalretraParser.RalretraAttributeCompilation
{
    public class ParameterJsonConverter : JsonCreationConverter<CompiledAttributeCommand.Parameter>
    {
        protected override CompiledAttributeCommand.Parameter Create(Type objectType, JObject jsonObject)
        {
            if (jsonObject.ContainsKey("type"))
            {
                // The token kind decides the class, not its contents. For example, "type": "int"
                // gives SimpleTypeParameter, while "type": { ... } gives ComplexTypeParameter.
                if (jsonObject["type"].Type == JTokenType.String)
                {
                    return new CompiledAttributeCommand.SimpleTypeParameter();
                }
                else
                {
                    return new CompiledAttributeCommand.ComplexTypeParameter();
                }
            }
            throw new JsonException($"Missing property 'type' on object expected to be of Parameter type");
        }
    }
}
