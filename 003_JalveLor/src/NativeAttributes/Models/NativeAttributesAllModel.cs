/*
 * Attribute model that exposes the base class's flat-list and list storage under the CBOR keys
 * "fl" and "l". It renders its simple, list and flat-list attributes for display through
 * DynamicHelper.
 */
namespace JalveLor.NativeAttributes.Models;

using Dahomey.Cbor.Attributes;
using System.Collections.Generic;

public class NativeAttributesAllModel : NativeAttributesBaseModel, IDynamicModel
{
    public NativeAttributesAllModel() { }

    public NativeAttributesAllModel(NativeAttribute a) : base(a)
    {
    }

    public NativeAttributesAllModel(List<NativeAttribute> items) : base(items)
    {
    }

    [CborProperty("fl")]
    public IDictionary<uint, IDictionary<uint, byte[]>> FlatListAttributes { get => FlatListAttr; set => FlatListAttr = value; }

    [CborProperty("l")]
    public NativeAttributeDictionary<uint, Dictionary<uint, Dictionary<uint, byte[]>>> ListAttributes { get => ListAttr; set => ListAttr = value; }

    /// <summary>
    /// All three collections must be non-null here, since DynamicHelper calls ToDictionary on each
    /// one.
    /// </summary>
    public dynamic AsDynamic(bool verbose = false)
    {
        return new
        {
            Simple = DynamicHelper.GetSimpleAsDynamic(SimpleAttributes, verbose),
            List = DynamicHelper.GetListAsDynamic(ListAttr, verbose),
            FlatList = DynamicHelper.GetFlatListAsDynamic(FlatListAttr, verbose),
        };
    }
}
