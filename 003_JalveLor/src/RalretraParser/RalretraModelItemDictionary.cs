/*
 * Stores items in a dictionary under a string key that each subclass derives through GetKey, and
 * enumerates them by value. The first item added for a key is kept. Add, Contains and Remove
 * ignore null items.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace JalveLor.RalretraParser
{
    internal abstract class RalretraModelItemDictionary<T> : IIndexedCollection<T>
    {
        protected Dictionary<string, T> Items { get; } = [];

        public int Count => Items.Count;

        public bool IsReadOnly => false;

        public bool TryGetValue(string key, [NotNullWhen(true)] out T? value)
        {
            return Items.TryGetValue(key, out value) && value is not null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(T item)
        {
            if (item == null)
            {
                return;
            }

            // TryAdd leaves an existing entry in place, so an item with a duplicate key is dropped
            // without error.
            Items.TryAdd(GetKey(item!), item);
        }

        protected abstract string GetKey(T item);

        public void Clear()
        {
            Items.Clear();
        }

        public bool Contains(T item)
        {
            if (item == null)
            {
                return false;
            }

            // The key must be present, and the stored item must also equal the given one under the
            // default comparer.
            return Items.TryGetValue(GetKey(item), out var one) && EqualityComparer<T>.Default.Equals(one, item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Items.Values.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            return item != null && Items.Remove(GetKey(item));
        }
    }
}
