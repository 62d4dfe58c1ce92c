using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using JalveLor.RalretraParser;

namespace JalveLor.NativeAttributes;

/// <summary>
/// Attributes looked up by path: "family/name", or "family/list/key/name" for list attributes, where
/// key is the index parameter's enum key or else its value. The first attribute of a path wins.
/// </summary>
internal class RalretraAttributeCollection : IEnumerable<RalretraAttribute>
{
    private readonly List<RalretraAttribute> _attributes;
    private readonly Dictionary<string, RalretraAttribute> _byPath = new();

    public RalretraAttributeCollection(IEnumerable<RalretraAttribute> attributes)
    {
        _attributes = new List<RalretraAttribute>(attributes);
        foreach (var attribute in _attributes)
        {
            _byPath.TryAdd(GetPath(attribute), attribute);
        }
    }

    public bool TryGetAttribute(string path, [NotNullWhen(true)] out RalretraAttribute? attribute) =>
        _byPath.TryGetValue(path, out attribute);

    public IEnumerator<RalretraAttribute> GetEnumerator() => _attributes.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private static string GetPath(RalretraAttribute attribute)
    {
        if (attribute.List == null)
        {
            return attribute.Family + "/" + attribute.Name;
        }

        var key = attribute.IndexParameter.Type.IsEnum ? attribute.IndexParameter.EnumKeyValue : attribute.IndexParameter.ValueAsString;
        return $"{attribute.Family}/{attribute.List.Name}/{key}/{attribute.Name}";
    }
}
