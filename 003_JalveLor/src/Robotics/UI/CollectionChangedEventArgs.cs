/*
 * Holds the items added and removed by one collection change; either list may be null.
 */
namespace JalveLor.Robotics.UI
{
    using System.Collections.Generic;

    internal class CollectionChangedEventArgs<T>
    {
        public IEnumerable<T> NewItems { get; set; }
        public IEnumerable<T> OldItems { get; set; }
    }
}
