/*
 * Format enums, plus the delegate that chooses the CBOR attribute format from a family and an
 * attribute name.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Buffers;
using System.Buffers.Binary;
using NLog;

namespace JalveLor.Format
{
    public enum AttributeCborFormat
    {
        NoHeader,
        IncludeHeader
    }

    public enum AttributeJsonFormat
    {
        /// <summary>
        /// Default is -1, set apart from V1 at 1 and V2 at 2.
        /// </summary>
        Default = -1,
        V1 = 1,
        V2
    }

    public delegate AttributeCborFormat AttributeFormatDelegate(string family, string attributeName);

    public enum RalretraSampleType
    {
        Event
    }

}
