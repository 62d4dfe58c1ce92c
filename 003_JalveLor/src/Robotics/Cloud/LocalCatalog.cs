/*
 * JSON shape for a catalog with a version number, resource entries and language codes. Opt-in
 * serialization maps only the three marked properties, and each must be present when read.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud
{
	[JsonObject(MemberSerialization.OptIn)]
	public class LocalCatalog
	{
		public LocalCatalog(int version, CatalogResource[] resources, string[] languages)
		{
			Version = version;
			Resources = resources;
			Languages = languages;
		}

		[JsonProperty("languages", Required = Required.Always)]
		public string[] Languages { get; private set; }

		[JsonProperty("version", Required = Required.Always)]
		public int Version { get; private set; }

		[JsonProperty("resources", Required = Required.Always)]
		public CatalogResource[] Resources { get; private set; }
	}
}
