/*
 * Holds a parameter name list and a Get string; Clone copies the list into a new one and keeps a
 * null list null.
 */
using System.Collections.Generic;

namespace JalveLor.RalretraParser;

public class RalretraLength
{
    public RalretraLength Clone()
    {
        return new RalretraLength
        {
            Params = Params == null ? null : new List<string>(Params),
            Get = Get,
        };
    }

    public List<string> Params { get; set; } = new List<string>();

    public string Get { get; set; }
}
