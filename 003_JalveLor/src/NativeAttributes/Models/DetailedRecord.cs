/*
 * Record subclass that copies the time and response fields from an existing record and also keeps
 * the CBOR object it came from, which must not be null.
 */
using System;
using Dahomey.Cbor.ObjectModel;

namespace JalveLor.NativeAttributes.Models
{
    internal class DetailedRecord : Record
    {
        internal DetailedRecord(CborObject underlyingObject, Record baseRecord)
        {
            UnderlyingObject = underlyingObject ?? throw new ArgumentNullException(nameof(underlyingObject));
            UtcTime = baseRecord.UtcTime;
            MillisecondsSinceStart = baseRecord.MillisecondsSinceStart;
            RecordResponses = baseRecord.RecordResponses;
        }

        internal CborObject UnderlyingObject { get; }
    }
}
