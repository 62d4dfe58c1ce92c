/*
 * Records parts added and removed as a net change set. Remove cancels a matching pending add, and
 * then nothing is recorded as removed. Add cancels a matching pending removal and still records
 * the add. Matching goes by reference first, then by HID when either part has one, otherwise by
 * serial number and PNC, all compared case-insensitively. Because matching reads Part.HID,
 * comparing parts can delete an unparsable hid from a part's fingerprint.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Cpms
{
    [JsonConverter(typeof(PartCollectionJsonConverter))]
    public class PartCollection
    {
        /// <summary>
        /// A part matching an entry already in its list is never added to that list again.
        /// </summary>
        private readonly List<Part> _added = new List<Part>();
        private readonly List<Part> _removed = new List<Part>();

        public IReadOnlyList<Part> Added => _added;
        public IReadOnlyList<Part> Removed => _removed;

        public void Clear()
        {
            _added.Clear();
            _removed.Clear();
        }

        public void Remove(Part part)
        {
            // Ignores null and parts that already match a pending removal.
            if (part == null || IndexOf(_removed, part) > -1)
                return;

            // Example: Add(A), then Remove of a part with A's HID, empties Added and leaves
            // Removed empty too.
            var index = IndexOf(_added, part);
            if (index > -1)
            {
                _added.RemoveAt(index);
                return;
            }

            _removed.Add(part);
        }

        public void Add(Part part)
        {
            if (part == null || IndexOf(_added, part) > -1)
                return;

            // Unlike Remove, this does not stop after cancelling a removal: Remove(A) then Add(A)
            // leaves A in Added only.
            var index = IndexOf(_removed, part);
            if (index > -1)
                _removed.RemoveAt(index);

            _added.Add(part);
        }

        /// <summary>
        /// Returns the index of the first item matching part, or -1; null entries are skipped.
        /// </summary>
        private static int IndexOf(IReadOnlyList<Part> collection, Part part)
        {
            for (var i = 0; i < collection.Count; i++)
            {
                var item = collection[i];
                if (item == null)
                    continue;

                // Same reference = same object (but last part might be overridden by new state so this is not constant)
                if (item == part)
                    return i;

                // Parts without a HID, serial number or PNC compare equal, because
                // string.Equals(null, null) is true, so a second blank part is treated as a
                // duplicate.
                if ((!string.IsNullOrWhiteSpace(item.HID) || !string.IsNullOrWhiteSpace(part.HID))
                        ? IsEqualsByHid(part, item)
                        : IsEqualsBySerialNumberAndPnc(part, item))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// A null HID converts to an empty string, so a part with a HID never matches one without.
        /// </summary>
        private static bool IsEqualsByHid(Part part, Part next) => string.Equals(next.HID, part.HID, System.StringComparison.InvariantCultureIgnoreCase);

        private static bool IsEqualsBySerialNumberAndPnc(Part part, Part next) =>
            string.Equals(next.Serialnumber, part.Serialnumber, System.StringComparison.InvariantCultureIgnoreCase) &&
            string.Equals(next.PNC, part.PNC, System.StringComparison.InvariantCultureIgnoreCase);
    }
}
