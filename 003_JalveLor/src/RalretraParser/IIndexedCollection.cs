using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// An indexed collection is a very simple type of dictionary that has a one-to-one relationship
    /// between the 'Key' and 'Value'. In the case of JalveLor, this means that the key will
    /// always match the 'Name' of value, just like it would for an Enum.
    /// </summary>
    /// <typeparam name="T">Any value that has a 'Name' property. Usually IRalretraModelEntry.</typeparam>
    public interface IIndexedCollection<T> : ICollection<T>
    {
        /// <summary>
        /// Looks an item up by its Name key, and value is non-null only when the method returns
        /// true.
        /// </summary>
        bool TryGetValue(string key, [NotNullWhen(true)] out T value);
    }
}
