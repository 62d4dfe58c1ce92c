/*
 * Builds a composite attribute from a raw base attribute and a set of child attributes. The base's
 * members are carried over. The index parameter and list go through their own null-safe clone
 * calls, so a null stays null. The children are fixed once into a list by ToList. ToString reports
 * family, name and child count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalveLor.RalretraParser;

public class NestedRalretraAttribute : RalretraAttribute
{
    public NestedRalretraAttribute(RawRalretraAttribute baseAttribute, IEnumerable<RalretraAttribute> nestedAttributes)
    {
        BaseAttribute = baseAttribute;
        Family = baseAttribute.Family;
        Name = baseAttribute.Name;
        Description = baseAttribute.Description;
        Set = baseAttribute.Set;
        Get = baseAttribute.Get;
        Protocol = baseAttribute.Protocol;
        Type = baseAttribute.Type;
        Params = baseAttribute.Params;
        ParamIndex = baseAttribute.ParamIndex;
        IndexParameter = baseAttribute.IndexParameter?.CloneArgument();

        List = baseAttribute.List?.Clone();
        // ToList throws on a null sequence, and a null base attribute fails at the first member
        // read.
        Children = nestedAttributes.ToList();
    }

    public IReadOnlyList<RalretraAttribute> Children { get; internal set; }
    public RawRalretraAttribute BaseAttribute { get; }

    public override string ToString()
    {
        return $"(nested) {Family}/{Name}: {Children.Count} children";
    }
}
