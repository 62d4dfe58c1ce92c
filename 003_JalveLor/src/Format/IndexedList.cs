using System;
using System.Collections.Generic;
using System.Linq;

namespace JalveLor.Format
{
    public enum ListType
    {
        Array,
        EnumIndexedList,
        Dictionary
    }

    /// <summary>
    /// Indexes are strings, so Add and TryGetValue must use the same text form of a key, including
    /// for enum keys.
    /// </summary>
    internal interface IJsonIndexedList
    {
        /// <summary>
        /// Add an object to the list
        /// </summary>
        /// <param name="index">The index value for the list object.</param>
        /// <param name="value">The object to be stored.</param>
        void Add(string index, object value);

        /// <summary>
        /// Try to get an object from the list
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        bool TryGetValue(string index, out object value);
    }
}
