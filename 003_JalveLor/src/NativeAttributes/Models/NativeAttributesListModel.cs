/*
 * Native attribute model whose CBOR form has the simple map under "s" and the list map under "l",
 * keyed by list id, then index, then attribute id.
 */
using Dahomey.Cbor.Attributes;
using System.Collections.Generic;

namespace JalveLor.NativeAttributes.Models;

public class NativeAttributesListModel : NativeAttributesBaseModel, IDynamicModel
{
    public NativeAttributesListModel() { }

    public NativeAttributesListModel(NativeAttribute a) : base(a)
    {

    }

    public NativeAttributesListModel(IEnumerable<NativeAttribute> items): base(items)
    {
        
    }

    [CborProperty("l")]
    public NativeAttributeDictionary<uint,Dictionary<uint,Dictionary<uint, byte[]>>> ListAttributes
    {
        get { return ListAttr; }
        set { ListAttr = value; }
    }

    /// <summary>
    /// The verbose flag is passed through to DynamicHelper for both maps.
    /// </summary>
    public object AsDynamic(bool verbose = false)
    {
        return new
        {
            simple = DynamicHelper.GetSimpleAsDynamic(SimpleAttributes, verbose),
            list = DynamicHelper.GetListAsDynamic(ListAttr, verbose)
        };
    }
}
