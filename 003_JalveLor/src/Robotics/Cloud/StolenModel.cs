/*
 * Json.NET shape of a theft report: ReportModel holds the stolen unit's identity, theft date,
 * country, free text and attachment list, with StolenParts flagging whether the mower, the
 * charging station or both were taken.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace JalveLor.Robotics.Cloud
{
    public class ReportModel
    {
        [JsonProperty(propertyName: "id")]
        public string Id { get; set; }

        [JsonProperty(propertyName: "serialnumber")]
        public string SerialNumber { get; set; }

        [JsonProperty(propertyName: "model")]
        public string Model { get; set; }

        [JsonProperty(propertyName: "dateoftheft")]
        public DateTime DateOfTheft { get; set; }

        [JsonProperty(propertyName: "country")]
        public string Country { get; set; }

        [JsonProperty(propertyName: "stolenparts")]
        public StolenParts StolenParts { get; set; }

        [JsonProperty(propertyName: "information")]
        public string Information { get; set; }

        /// <summary>
        /// The singular 'attachment' key carries the whole list of attachment strings.
        /// </summary>
        [JsonProperty(propertyName: "attachment")]
        public List<string> Attachments { get; set; }
    }

    public class StolenParts
    {
        [JsonProperty(propertyName: "mower")]
        public bool Mower { get; set; }

        [JsonProperty(propertyName: "chargingstation")]
        public bool ChargingStation { get; set; }
    }
}
