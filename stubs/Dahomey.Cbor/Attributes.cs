// Stands in for the attributes of the Dahomey.Cbor package (not served by the registry):
// only the members this solution calls.
using System;

namespace Dahomey.Cbor.Attributes;

/// <summary>Names the CBOR map key of a property.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class CborPropertyAttribute : Attribute
{
    public CborPropertyAttribute(string propertyName)
    {
        PropertyName = propertyName;
    }

    public string PropertyName { get; }
}

/// <summary>Leaves a property out of CBOR.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class CborIgnoreAttribute : Attribute
{
}
