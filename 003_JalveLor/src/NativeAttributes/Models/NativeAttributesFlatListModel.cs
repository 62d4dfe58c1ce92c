/*
 * Native attribute model whose CBOR form has the simple map under "s" and the flat-list map under
 * "fl". AsDynamic turns both maps into an anonymous object through DynamicHelper.
 */
using Dahomey.Cbor.Attributes;
using System.Collections.Generic;

namespace JalveLor.NativeAttributes.Models;

public class NativeAttributesFlatListModel : NativeAttributesBaseModel, IDynamicModel
{
    public NativeAttributesFlatListModel() { }

    public NativeAttributesFlatListModel(NativeAttribute a) : base(a)
    {
    }

    public NativeAttributesFlatListModel(List<NativeAttribute> items) : base(items)
    {
    }

    /// <summary>
    /// The flat-list map is reachable only through this property. The constructors use the base
    /// Add, which puts attributes that have a ListId into the list map, and this class does not
    /// serialize that map.
    /// </summary>
    [CborProperty("fl")]
    public IDictionary<uint, IDictionary<uint, byte[]>> FlatListAttributes
    {
        get { return FlatListAttr; }
        set { FlatListAttr = value; }
    }

    public object AsDynamic(bool verbose = false)
    {
        return new
        {
            simple = DynamicHelper.GetSimpleAsDynamic(SimpleAttributes, verbose),
            flatlist = DynamicHelper.GetFlatListAsDynamic(FlatListAttr, verbose)
        };
    }
}
