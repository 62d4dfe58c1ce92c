/*
 * Newtonsoft converter that flattens NativeAttributesJsonModel into one JSON object, with Message
 * and ResponseResult beside one key per family. Reading reverses this. The two reserved keys fill
 * the matching properties, and every other key must hold a family object. The members of each
 * family object are sorted into attributes or lists by their first entry.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace JalveLor.RalretraServer.Json;

public class NativeAttributeJsonConverter : JsonConverter<NativeAttributesJsonModel>
{
    public override void WriteJson(JsonWriter writer, NativeAttributesJsonModel? value, JsonSerializer serializer)
    {
        var jObject = new JObject();
        if (!string.IsNullOrEmpty(value.Message))
        {
            jObject.Add("Message", value.Message);
        }
        // The enum's zero value is left out; on reading, a missing key simply leaves the property
        // at that same default.
        if (value.ResponseResult != default)
        {
            jObject.Add("ResponseResult", value.ResponseResult.ToString());
        }

        foreach (var (family, familyModel) in value.Families)
        {
            jObject.Add(family, familyModel.ToJObject());
        }
        jObject.WriteTo(writer);
    }

    public override NativeAttributesJsonModel? ReadJson(JsonReader reader, Type objectType, NativeAttributesJsonModel? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // With an existing value, families are added into it, and Families.Add throws if a family
        // is already present.
        var attributes = hasExistingValue ? existingValue : new NativeAttributesJsonModel();
        var jObject = JObject.Load(reader);
        foreach (var (family, familyObject) in jObject)
        {
            if (family == "Message")
            {
                attributes.Message = (string?)familyObject;
                continue;
            }
            if (family == "ResponseResult")
            {
                attributes.ResponseResult = ParseEnum(attributes.ResponseResult, familyObject!);
                continue;
            }
            JObject familyJObject = familyObject.CastOrThrow<JObject>(family);
            var familyModel = new FamilyJsonModel();
            attributes.Families.Add(family, familyModel);

            foreach (var (attrParamList, parametersObject) in familyJObject)
            {
                JObject parametersJObject = parametersObject.CastOrThrow<JObject>(attrParamList);
                // First is the first property and its First is that property's value. Example:
                // {"Speed":{"Level":{"ValueAsDynamic":5}}} is an attribute, because its first
                // value holds ValueAsDynamic. By contrast, {"1":{"Speed":{...}}} becomes a list.
                var firstIndex = parametersJObject.First?.First as JObject;
                // An empty object has no first entry, so it becomes an empty list.
                if (firstIndex == null || firstIndex.GetValue("ValueAsDynamic") == null)
                {
                    familyModel.Lists.Add(attrParamList, new AttributeListJsonModel(parametersJObject));
                }
                else
                {
                    familyModel.Attributes.Add(attrParamList, new AttributeParameters(parametersJObject));
                }
            }
        }

        return attributes;
    }

    /// <summary>
    /// The discarded first argument only fixes T; Enum.Parse throws for a name that is not a
    /// member.
    /// </summary>
    private static T ParseEnum<T>(T _, JToken token) where T : struct, Enum
    {
        return Enum.Parse<T>((string)token!);
    }
}
