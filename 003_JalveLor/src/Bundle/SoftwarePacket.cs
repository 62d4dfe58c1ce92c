/*
 * Groups a packet's software items and external software with its name, version, article number
 * and release event; Metadata reads it from the softwarePackage key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Bundle;

public class SoftwarePacket {
	[JsonProperty("Softwares")]
	public IList<SoftwareItem> SoftwareItems { get; set; }

	[JsonProperty("Name")]
	public string Name { get; set; }

	[JsonProperty("Version")]
	public string Version { get; set; }

	[JsonProperty("articleNumber")]
	public string ArticleNumber { get; set; }

	[JsonProperty("ReleaseEvent")]
	public string ReleaseEvent { get; set; }

	[JsonProperty("ExternalSoftwares")]
	public IList<ExternalSoftware> ExternalSoftwares { get; set; }
}
