namespace JalveLor.InternalAttributes;

/// <summary>
/// One requested entry of an attribute list: its index value and, optionally, the one attribute
/// wanted from it.
/// </summary>
internal class ListIndexSubset
{
    public ListIndexSubset(object indexValue, string specificAttributeName = null)
    {
        IndexValue = indexValue;
        SpecificAttributeName = specificAttributeName;
    }

    public object IndexValue { get; }

    public string SpecificAttributeName { get; }
}
