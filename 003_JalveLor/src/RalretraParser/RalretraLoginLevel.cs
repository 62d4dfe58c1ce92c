/*
 * A named login level whose name cannot be null; its constructor is internal.
 */
using System;

namespace JalveLor.RalretraParser;

public class RalretraLoginLevel
{
    internal RalretraLoginLevel(string name)
    {
        Name = name ?? throw new ArgumentNullException(nameof(name));
    }

    public string Name { get; }
}
