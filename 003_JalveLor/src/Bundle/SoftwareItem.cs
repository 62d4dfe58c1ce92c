/*
 * Describes one software entry of a software packet, using the same PascalCase JSON keys as Node.
 */
using Newtonsoft.Json;

namespace JalveLor.Bundle;

public class SoftwareItem {
	/// <summary>
	/// NodeType is a plain int and never null, so the Ignore setting never drops it.
	/// </summary>
	[JsonProperty("NodeType", NullValueHandling = NullValueHandling.Ignore)]
	public int NodeType  { get; set; }

	[JsonProperty("LoaderFileName")]
	public string LoaderFileName { get; set; }

	[JsonProperty("Type")]
	public string Type { get; set; }

	[JsonProperty("LoaderVersion")]
	public string LoaderVersion { get; set; }

	[JsonProperty("Version")]
	public string Version { get; set; }

	[JsonProperty("FileName")]
	public string FileName { get; set; }

	[JsonProperty("BoardType")]
	public string BoardType { get; set; }
}
