using System.Collections.Generic;

namespace JalveLor.Format
{
    /// <summary>
    /// A JSON object under construction: names to values (strings, numbers, dictionaries, further
    /// JSON-like objects and arrays).
    /// </summary>
    internal class JsonLikeObject : Dictionary<string, object>, IJsonIndexedList
    {
        public bool TryGetValueOfType<T>(string key, out T value)
        {
            if (TryGetValue(key, out var found) && found is T typed)
            {
                value = typed;
                return true;
            }

            value = default;
            return false;
        }
    }

    /// <summary>
    /// A JSON array whose elements are also found by their index text.
    /// </summary>
    internal class JsonLikeArray : List<object>, IJsonIndexedList
    {
        private readonly Dictionary<string, object> _byIndex = new Dictionary<string, object>();

        public void Add(string index, object value)
        {
            _byIndex.Add(index, value);
            Add(value);
        }

        public bool TryGetValue(string index, out object value) => _byIndex.TryGetValue(index, out value);
    }
}
