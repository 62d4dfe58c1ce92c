/*
 * Maps list index strings to the attribute entry stored at each index, following the JSON shape
 * {"index": {"attribute": {parameters}}}. The constructor turns each index's object into an
 * AttributeListItemJsonModel, and ToJObject and Clone walk the same two levels back.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace JalveLor.RalretraServer.Json;

using Attributes = Dictionary<string, AttributeListItemJsonModel>;

public class AttributeListJsonModel : Attributes
{
    public AttributeListJsonModel() : base()
    {}

    public AttributeListJsonModel(JObject attributeListJObject) : base()
    {
        // Index keys stay strings here; they become enum or integer values only later, when
        // RalretraServerHelper converts the model to attributes.
        foreach (var (index, objectIndex) in attributeListJObject)
        {
            var indexModel = objectIndex.CastOrThrow<JObject>(index);
            Add(index, new AttributeListItemJsonModel(indexModel));
        }
    }

    public JObject ToJObject()
    {
        var jObject = new JObject();
        foreach (var (indexStr, indexModel) in this)
        {
            jObject.Add(indexStr, indexModel.ToJObject());
        }

        return jObject;
    }

    public AttributeListJsonModel Clone()
    {
        var clone = new AttributeListJsonModel();
        foreach (var (indexStr, indexModel) in this)
        {
            clone.Add(indexStr, indexModel.Clone());
        }
        return clone;
    }
}
