using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using JalveLor.Format;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// A list of attributes indexed by IndexParam, as read from the attributeLists section (or
    /// converted from a version 2 list).
    /// </summary>
    public class RalretraAttributeList
    {
        [JsonProperty("family")]
        [System.Text.Json.Serialization.JsonPropertyName("family")]
        public string Family { get; set; }

        [JsonProperty("name")]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        [System.Text.Json.Serialization.JsonPropertyName("description")]
        public string Description { get; set; } = String.Empty;

        [JsonProperty("protocol")]
        [System.Text.Json.Serialization.JsonPropertyName("protocol")]
        public RalretraAttributeListIndexProtocol Protocol { get; set; } = new RalretraAttributeListIndexProtocol();

        [JsonProperty("tags")]
        [System.Text.Json.Serialization.JsonPropertyName("tags")]
        public HashSet<string> Tags { get; set; } = new HashSet<string>();

        [JsonProperty("indexParam")]
        [System.Text.Json.Serialization.JsonPropertyName("indexParam")]
        public RalretraAttributeParam IndexParam { get; set; } = new RalretraAttributeParam();

        /// <summary>
        /// Index parameter and tags are copied; the protocol is shared.
        /// </summary>
        public RalretraAttributeList Clone()
        {
            return new RalretraAttributeList
            {
                Family = Family,
                Name = Name,
                Description = Description,
                Protocol = Protocol,
                Tags = new HashSet<string>(Tags ?? new HashSet<string>()),
                IndexParam = IndexParam?.Clone(),
            };
        }

        /// <summary>
        /// Enum-indexed when the index type is an enum, a dictionary when its range is a dictionary,
        /// else an array.
        /// </summary>
        public ListType GetListType()
        {
            if (IndexParam.Type.IsEnum)
            {
                return ListType.EnumIndexedList;
            }

            return IndexParam.Type.Range?.Dictionary != null ? ListType.Dictionary : ListType.Array;
        }

        /// <summary>
        /// Family id in the high 16 bits and list id in the low 16 bits, e.g. 5 and 3 give 0x00050003.
        /// </summary>
        public uint GetListIndex()
        {
            return (uint.Parse(Protocol.FamilyId) << 16) | (uint.Parse(Protocol.ListId) & ushort.MaxValue);
        }
    }
}
