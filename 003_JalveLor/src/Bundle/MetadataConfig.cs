/*
 * Holds a device group, type and variant as three integers read from JSON.
 */
using Newtonsoft.Json;

namespace JalveLor.Bundle;

public class MetadataConfig {

	[JsonProperty("group")]
	public int Group { get; set; }

	[JsonProperty("type")]
	public int Type { get; set; }

	[JsonProperty("variant")]
	public int Variant { get; set; }
}
