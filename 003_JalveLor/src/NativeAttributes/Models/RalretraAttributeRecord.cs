/*
 * Data-collector record that carries one RalretraAttribute.
 */
using JalveLor.RalretraParser;

namespace JalveLor.NativeAttributes.Models;

public class RalretraAttributeRecord : BaseDataCollectorRecord
{
    public RalretraAttribute RalretraAttribute { get; set; }
}
