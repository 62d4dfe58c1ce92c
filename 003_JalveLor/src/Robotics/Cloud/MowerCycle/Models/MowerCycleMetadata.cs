/*
 * JSON record for one mower cycle data package, as returned in a list by
 * MowerCycleService.GetMowerCycleMetadataRecords. It holds the sampled time span, the sample
 * count, an optional average position, the file path and error flags.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalveLor.Robotics.Cloud.MowerCycle.Models;

public class MowerCycleMetadata
{
	[JsonProperty("id")]
	public string Id { get; set; }
	/// <summary>
	/// UnixDateTimeConverter reads a count of seconds since the Unix epoch. For example, 60 becomes
	/// one minute past the epoch, as a UTC DateTime.
	/// </summary>
	[JsonProperty("minTimestamp")]
	[JsonConverter(typeof(UnixDateTimeConverter))]
	public DateTime MinTimestamp { get; set; }
	[JsonProperty("maxTimestamp")]
	[JsonConverter(typeof(UnixDateTimeConverter))]
	public DateTime MaxTimestamp { get; set; }
	[JsonProperty("ralretraVersion")]
	public string RalretraVersion { get; set; }
	[JsonProperty("serialNumber")]
	public int SerialNumber { get; set; }
	[JsonProperty("numberOfSamples")]
	public int NumberOfSamples { get; set; }
	/// <summary>
	/// Nullable, so a missing or null value stays null instead of turning into a zero coordinate.
	/// </summary>
	[JsonProperty("averageLongitude")]
	public double? AverageLongitude { get; set; }
	[JsonProperty("averageLatitude")]
	public double? AverageLatitude { get; set; }
	[JsonProperty("filePath")]
	public string FilePath { get; set; }
	[JsonProperty("hasError")]
	public bool HasError { get; set; }
	[JsonProperty("hasFatalError")]
	public bool HasFatalError { get; set; }
	[JsonProperty("hasRestricted")]
	public bool HasRestricted { get; set; }
	[JsonProperty("partition")]
	public string Partition { get; set; }
	/// <summary>
	/// The JSON key begins with an underscore, unlike the others.
	/// </summary>
	[JsonProperty("_incomplete")] public bool Incomplete { get; set; }
}
