/*
 * Data-collector record that carries one RalretraElement.
 */
using JalveLor.RalretraParser;

namespace JalveLor.NativeAttributes.Models;

public class RalretraElementRecord : BaseDataCollectorRecord
{
    public RalretraElement RalretraElement { get; set; }
}
