/*
 * Holds the family names from a filter under their own collection type.
 */
using System.Collections.Generic;

namespace JalveLor.InternalAttributes;

internal class FamilyCollection : TypedCollection<string>
{
    public FamilyCollection(IEnumerable<string> input) : base(input)
    {
    }
}
