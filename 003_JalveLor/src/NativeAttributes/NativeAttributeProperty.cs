using System;
using JalveLor.Exceptions;

namespace JalveLor.NativeAttributes;

/// <summary>
/// Marks a property with the native attribute path it maps to.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class NativeAttributeProperty : Attribute
{
    public string[] Parts { get; }

    /// <summary>
    /// Native attribute path. Can contain up to 2 "/" to specify Index, SubCategory and Parameter.
    /// I.e: {Name} or {Name}/{Parameter} or {Name}/{0}/{Parameter}, you can also specify "{1}" for no index, or "{SubCategory}" in some cases
    /// </summary>
    /// <exception cref="JalveLorInvalidOperationException"></exception>
    public NativeAttributeProperty(string path)
    {
        if (path == null) { throw new ArgumentNullException(nameof(path)); }

        // Empty segments are dropped, so "A//B" gives two parts and a leading or trailing "/" adds
        // none.
        Parts = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

        // At most three parts are allowed. Fewer than three are accepted here, but top-level
        // scalar mapping indexes Parts[2] and throws on such paths.
        if (Parts.Length > 3)
        {
            throw new JalveLorInvalidOperationException($"Cannot create a {nameof(NativeAttributeProperty)} from path \"{path}\", too many parts");
        }
    }

    /// <summary>
    /// Gives the "Family/Name" key used for filtering, for example "A/B" from "A/B/C".
    /// </summary>
    internal string FirstTwoPartsPath
    {
        get
        {
            if (Parts.Length < 2)
            {
                throw new JalveLorInvalidOperationException($"Cannot get FirstTwoPartsPath of {nameof(NativeAttributeProperty)} with less than 2 parts");
            }
            return Parts[0] + "/" + Parts[1];
        }
    }
}
