/*
 * Keeps one family's plain attributes and its attribute lists in two separate dictionaries.
 * ToJObject, however, writes both into a single JSON object, attributes first and then lists.
 * Because of that, the reading converter has to tell the two kinds apart by their shape.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace JalveLor.RalretraServer.Json;

public class FamilyJsonModel
{
    public Dictionary<string, AttributeParameters> Attributes { get; set; } = new();
    public Dictionary<string, AttributeListJsonModel> Lists { get; set; } = new();

    public void Add(string attributeName, AttributeParameters attributeParameters)
    {
        Attributes.Add(attributeName, attributeParameters);
    }

    public void Add(string listName, AttributeListJsonModel listJsonModel)
    {
        Lists.Add(listName, listJsonModel);
    }

    /// <summary>
    /// Both kinds share one level, so JObject.Add throws if a list has the same name as an
    /// attribute.
    /// </summary>
    public JObject ToJObject()
    {
        var jObject = new JObject();
        foreach (var (attrName, attrModel) in Attributes)
        {
            jObject.Add(attrName, attrModel.ToJObject());
        }

        foreach (var (listName, listJsonModel) in Lists)
        {
            jObject.Add(listName, listJsonModel.ToJObject());
        }

        return jObject;
    }

    public FamilyJsonModel Clone()
    {
        var clone = new FamilyJsonModel();
        foreach (var (attrName, attrModel) in Attributes)
        {
            clone.Add(attrName, attrModel.Clone());
        }

        foreach (var (listName, listJsonModel) in Lists)
        {
            clone.Add(listName, listJsonModel.Clone());
        }

        return clone;
    }
}
