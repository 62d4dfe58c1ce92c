/*
 * Marks the property that holds a list item's key.
 */
using System;

namespace JalveLor.NativeAttributes;

[AttributeUsage(AttributeTargets.Property)]
public class NativeAttributeListKey : Attribute
{
    public NativeAttributeListKey()
    {
    }
}
