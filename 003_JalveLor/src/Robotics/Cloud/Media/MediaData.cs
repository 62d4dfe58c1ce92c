/*
 * Describes one downloadable media item read from JSON. Deserialization fails unless id, blob,
 * key, language and extension are all present. Assigning Target copies its brand and model entries
 * into MowerInfo, which is created once per instance and never serialized. FileName joins Blob and
 * Extension with a dot.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.Media
{
    public class MediaData
	{
		[JsonProperty("id", Required = Newtonsoft.Json.Required.Always)]
		public string Id { get; set; }
		[JsonProperty("blob", Required = Newtonsoft.Json.Required.Always)]
		public string Blob { get; set; }
		[JsonProperty("key", Required = Newtonsoft.Json.Required.Always)]
		public string Key { get; set; }

		private Dictionary<string, string> _target;
		[JsonProperty("target")]
		public Dictionary<string, string> Target 
		{
			get => _target;
			// A null dictionary is stored but leaves MowerInfo as it was, and a missing key keeps
			// the earlier Brand or Model value rather than clearing it.
			set
			{
				_target = value;

				if (_target == null)
				{
					return;
				}                
				if (_target.ContainsKey("brand"))
				{
					MowerInfo.Brand = _target["brand"];
				}
				if (_target.ContainsKey("model"))
				{
					MowerInfo.Model = _target["model"];
				}
			}
		}

		[JsonProperty("language", Required = Newtonsoft.Json.Required.Always)]
		public string Language { get; set; }
		[JsonProperty("extension", Required = Newtonsoft.Json.Required.Always)]
		public string Extension { get; set; }
		[JsonProperty("size")]
		public double Size { get; set; }
		[JsonProperty("group")]
		public int Group { get; set; }
		[JsonProperty("type")]
		public int Type { get; set; }
		[JsonProperty("variants")]
		public List<int> Variants { get; set; }
		[JsonIgnore]
		public double DownloadProgress { get; set; }
		[JsonIgnore]
		public MediaMowerInfo MowerInfo { get; } = new MediaMowerInfo();
		[JsonIgnore]
		public string FileName => Blob + "." + Extension;
		[JsonIgnore]
		public string VariantsAsString => string.Join(",", Variants);
	}
}
