/*
 * CBOR model of node and recording lists, with a display form built from each item's own
 * AsDynamic.
 */
namespace JalveLor.NativeAttributes.Models;

using System.Linq;
using System.Collections.Generic;
using Dahomey.Cbor.Attributes;

public class DataCollectorModel : IDynamicModel
{
    [CborProperty("nodes")]
    public List<Node>? Nodes { get; set; }

    [CborProperty("recordings")]
    public virtual List<Record>? Recordings { get; set; }

    public dynamic AsDynamic(bool verbose = false)
    {
        return new
        {
            Node = GetNodesAsDynamic(verbose),
            Recording = GetRecordingsAsDynamic(verbose)
        };
    }

    /// <summary>
    /// Both lists must be non-null before AsDynamic is called, because calling Select on a null
    /// list throws.
    /// </summary>
    private object GetNodesAsDynamic(bool verbose)
    {
        return Nodes!.Select(n => n.AsDynamic(verbose)).ToList();
    }

    private object GetRecordingsAsDynamic(bool verbose)
    {
        return Recordings!.Select(r => r.AsDynamic(verbose)).ToList();
    }
}
