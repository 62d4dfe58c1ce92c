/*
 * Identifies the bundle that a product item or lookup data points to, by id, creation date,
 * version, type, file name and blob.
 */
using System;
using Newtonsoft.Json;

namespace JalveLor.Bundle;

public class ProductItemBundle {
	[JsonProperty("id")]
	public string Id { get; set; }

	[JsonProperty("creationDate")]
	public DateTime CreationDate { get; set; }

	[JsonProperty("version")]
	public string Version { get; set; }

	[JsonProperty("type")]
	public string Type { get; set; }

	[JsonProperty("fileName")]
	public string FileName { get; set; }

	[JsonProperty("blob")]
	public string Blob { get; set; }
}
