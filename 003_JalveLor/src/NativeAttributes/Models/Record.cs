/*
 * One record decoded from CBOR, where "st" maps to UtcTime, "ms" to MillisecondsSinceStart and
 * "rsp" to the per-node responses. AsDynamic exposes these as utc, ms and responses.
 */
using System.Collections.Generic;
using System.Linq;
using Dahomey.Cbor.Attributes;

namespace JalveLor.NativeAttributes.Models;

public class Record : IDynamicModel
{
    [CborProperty("st")]
    public uint UtcTime { get; set; }

    [CborProperty("ms")]
    public uint MillisecondsSinceStart { get; set; }

    [CborProperty("rsp")]
    public List<RecordResponse> RecordResponses { get; set; }

    public object AsDynamic(bool verbose = false)
    {
        return new
        {
            utc = UtcTime,
            ms = MillisecondsSinceStart,
            responses = GetRecordResponsesAsDynamic(verbose),
        };
    }

    /// <summary>
    /// ToList builds the converted responses right away; a null RecordResponses makes Select throw
    /// ArgumentNullException.
    /// </summary>
    private object GetRecordResponsesAsDynamic(bool verbose)
    {
        return RecordResponses.Select(r => r.AsDynamic(verbose)).ToList();
    }
}
