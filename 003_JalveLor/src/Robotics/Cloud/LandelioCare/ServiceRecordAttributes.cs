using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using JalveLor.Robotics.MowerInterface.Extensions;

namespace JalveLor.Robotics.Cloud.LandelioCare
{
    /// <summary>
    /// ServiceRecord class, which contains all information about a service record performed on a service level.
    /// </summary>
    public class ServiceRecordAttributes
    {
        /// <summary>
        /// Key, name, value and unit entries; the factory sends run time, charge cycles and
        /// firmware.
        /// </summary>
        [JsonProperty("metaData")]
        public List<ServiceRecordMetaData> MetaData { get; set; }

        [JsonProperty("workshop")]
        public ServiceRecordWorkshop Workshop { get; set; }

        [JsonProperty("performedByType")]
        public string PerformedByType { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("recordDate")]
        public long RecordDateUnixTimeMillis { get; set; }

        [JsonIgnore]
        public DateTime RecordDate
        {
            // Decoding returns local time with the offset in force at that date, while encoding
            // goes through ToUnixTimeStamp whole seconds times 1000.
            get
            {
                var dateTime = DateTime.UnixEpoch;
                return dateTime.AddMilliseconds(RecordDateUnixTimeMillis).ToLocalTime();
            }
            set => RecordDateUnixTimeMillis = value.ToUnixTimeStamp() * 1000;
        }

        [JsonProperty("iprId")]
        public string IprId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Serialized by the library's enum handling; no converter is applied here.
        /// </summary>
        [JsonProperty("type")]
        public ServiceRecordRequestType Type { get; set; }
    }
}
