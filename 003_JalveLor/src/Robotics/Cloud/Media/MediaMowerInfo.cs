/*
 * Holds the brand and model copied from a media item's target map; neither is serialized.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.Media
{
    public class MediaMowerInfo
	{
		[JsonIgnore]
		public string Brand { get; set; }
		[JsonIgnore]
		public string Model { get; set; }
	}
}
