/*
 * Holds a dynamic data-collector document as a CBOR object with its recordings split out, plus a
 * hash of what remains. The constructor rejects null inputs, copies the recordings into a list and
 * deletes "recordings" from the passed object itself. It then MD5-hashes the UTF-16 text of the
 * rest and stores the hash Base64-encoded. Removing first keeps the recordings out of the hash, so
 * headers that print the same text get the same hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Dahomey.Cbor.ObjectModel;

namespace JalveLor.AlleZo.EmbeddedConfig
{
    class DynamicDataCollectorOutputModel
    {
        public DynamicDataCollectorOutputModel(CborObject cborObject, IEnumerable<DynamicRecording> dynamicRecordings)
        {
            DynamicData = cborObject ?? throw new ArgumentNullException(nameof(cborObject));
            DynamicRecordings = dynamicRecordings?.ToList() ?? throw new ArgumentNullException(nameof(dynamicRecordings));

            DynamicData.Remove("recordings");

            // Generate the header hash for the dynamic model.
            using var md5 = MD5.Create();
            var bytes = md5.ComputeHash(Encoding.Unicode.GetBytes(DynamicData.ToString()!));
            HeaderHash = Convert.ToBase64String(bytes);
        }

        public CborObject DynamicData { get; }

        public IReadOnlyCollection<DynamicRecording> DynamicRecordings { get; }

        internal string HeaderHash { get; }
    }
}
