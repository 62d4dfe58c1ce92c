/*
 * Event data pairing a catalog resource's previous and replacement entries, set at construction
 * and read-only afterwards.
 */
using System;

namespace JalveLor.Robotics.Cloud
{
    public class ResourceChangedEventArgs : EventArgs
    {
        public ResourceChangedEventArgs(CatalogResource oldEntry, CatalogResource newEntry)
        {
            OldEntry = oldEntry;
            NewEntry = newEntry;
        }

        public CatalogResource OldEntry { get; }
        public CatalogResource NewEntry { get; }
    }
}
