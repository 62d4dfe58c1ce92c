/*
 * Declares the JSON shape of a device record: an optional id, a fingerprint, attributes and a list
 * of market configurations, each mapped to a lowercase JSON key by Newtonsoft.Json attributes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using JalveLor.Robotics.Models.Snapshot.DeviceInformation;

namespace JalveLor.Robotics.Cloud.Devices
{
	/// <summary>
	/// A class representation of a device record entry.
	/// </summary>
	public class DeviceRecord
	{
		[JsonProperty("id")]
		public Guid? Id { get; set; }

		[JsonProperty("fingerprint")]
		public Fingerprint Fingerprint { get; set; }

		[JsonProperty("attributes")]
		public Attributes Attributes { get; set; }

		[JsonProperty("marketconfigs")]
		public IList<MarketConfig> MarketConfigs { get; set; }
	}

	/// <summary>
	/// One market configuration entry made of three integer codes; any key missing from the JSON
	/// deserializes to 0.
	/// </summary>
	public class MarketConfig
	{
		[JsonProperty("group")]
		public int Group { get; set; }
		[JsonProperty("type")]
		public int Type { get; set; }
		[JsonProperty("variant")]
		public int Variant { get; set; }
	}


}
