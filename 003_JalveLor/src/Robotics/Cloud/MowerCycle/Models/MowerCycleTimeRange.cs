/*
 * Time span of a mower's recorded cycle data, as returned by
 * MowerCycleService.GetMowerCycleTimeRange. The raw long timestamps are kept, and DateTime views
 * are derived from them.
 */
using System;
using Newtonsoft.Json;
using JalveLor.Robotics.MowerInterface.Extensions;

namespace JalveLor.Robotics.Cloud.MowerCycle.Models;

public class MowerCycleTimeRange
{
	[JsonProperty("maxTimestamp")]
	public long MaxTimestamp { get; set; }
	
	[JsonProperty("minTimestamp")]
	public long MinTimestamp { get; set; }

	/// <summary>
	/// Recomputed from the raw value each time it is read, so changing MinTimestamp changes this
	/// result.
	/// </summary>
	public DateTime MinDateTime => DateTimeExtensions.ConvertFromUnixTimeStamp(MinTimestamp);

	public DateTime MaxDateTime => DateTimeExtensions.ConvertFromUnixTimeStamp(MaxTimestamp);
}
