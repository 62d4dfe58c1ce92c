/*
 * Holds one list entry: attribute names mapped to their parameter sets. It is read from a JSON
 * object whose values are each expected to be objects, written back with ToJObject, and copied
 * with Clone.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace JalveLor.RalretraServer.Json;

using Attributes = Dictionary<string, AttributeParameters>;

public class AttributeListItemJsonModel : Attributes
{
    public AttributeListItemJsonModel() : base()
    {
    }

    public AttributeListItemJsonModel(JObject listItemObject) : base()
    {
        // Dictionary.Add throws on a repeated name, but the keys of a single JObject are already
        // distinct.
        foreach (var (attrName, attrToken) in listItemObject)
        {
            var parameters = attrToken.CastOrThrow<JObject>(attrName);
            Add(attrName, new AttributeParameters(parameters));
        }
    }

    public JObject ToJObject()
    {
        var jObject = new JObject();
        foreach (var (attrName, attrParams) in this)
        {
            jObject.Add(attrName, attrParams.ToJObject());
        }

        return jObject;
    }

    public AttributeListItemJsonModel Clone()
    {
        var clone = new AttributeListItemJsonModel();
        foreach (var (attrName, attrParams) in this)
        {
            // Each parameter set is cloned as well, so adding or removing parameters in the copy
            // leaves this entry's sets untouched.
            clone.Add(attrName, attrParams.Clone());
        }
        return clone;

    }
}
