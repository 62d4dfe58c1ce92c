/*
 * Holds a media list and service URL; TotalSize and ProgressSize sum item sizes and progress,
 * giving 0 when Data is null.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.Media
{
    public class MediaModel
	{
		[JsonProperty("data")]
		public IList<MediaData> Data { get; set; }
		[JsonProperty("serviceUrl")]
		public string ServiceUrl { get; set; }
		[JsonIgnore]
		public double TotalSize => Data?.Sum(i => i.Size) ?? 0;
		[JsonIgnore]
		public double ProgressSize => Data?.Sum(i => i.DownloadProgress) ?? 0;
	}
}
