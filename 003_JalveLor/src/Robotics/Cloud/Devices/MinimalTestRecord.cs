/*
 * Maps a small test record from JSON: an optional id and two optional times, plus source and who
 * strings; absent keys stay null.
 */
using System;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.Devices
{
	public class MinimalTestRecord
	{
		[JsonProperty("id")]
		public Guid? Id { get; set; }

		[JsonProperty("source")]
		public string Source { get; set; }

		[JsonProperty("dateTime")]
		public DateTime? DateTime { get; set; }

		[JsonProperty("timestamp")]
		public DateTime? TimeStamp { get; set; }

		[JsonProperty("who")]
		public string Who { get; set; }
    }
}
