using System.Collections;
using System.Collections.Generic;

namespace JalveLor.InternalAttributes;

/// <summary>
/// A read-only list of filter items, subclassed per kind so kinds are not mixed up.
/// </summary>
internal class TypedCollection<T> : IEnumerable<T>
{
    private readonly List<T> _items;

    public TypedCollection(IEnumerable<T> input)
    {
        _items = new List<T>(input);
    }

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
