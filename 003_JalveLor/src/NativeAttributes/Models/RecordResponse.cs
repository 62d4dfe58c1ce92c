/*
 * Pairs a node index (CBOR "ni") with that node's attributes (CBOR "a"), decoded as a flat-list
 * model. AsDynamic hands the attributes to that model's own AsDynamic.
 */
using Dahomey.Cbor.Attributes;

namespace JalveLor.NativeAttributes.Models;

public class RecordResponse : IDynamicModel
{
    [CborProperty("ni")]
    public uint NodeIndex { get; set; }

    [CborProperty("a")]
    public NativeAttributesFlatListModel AttributesModel { get; set; }

    public object AsDynamic(bool verbose = false)
    {
        return new
        {
            ni = NodeIndex,
            a = AttributesModel.AsDynamic(verbose),
        };
    }
}
