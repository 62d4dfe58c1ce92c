using System.Collections.Generic;

namespace JalveLor.NativeAttributes.Models;

/// <summary>
/// The list table of the native attribute models (list id, then index, then attribute id); a
/// dictionary of its own type so the CBOR "l" map has a named shape.
/// </summary>
public class NativeAttributeDictionary<TKey, TValue> : Dictionary<TKey, TValue> where TKey : notnull
{
}
