using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace JalveLor.Robotics.Cloud.Devices
{
	/// <summary>
	/// Represents a resource attachment on a statistics object.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class ResourceAttachment
    {


		/// <summary>
		/// Initializes an instance of the <see cref="ResourceAttachment"/> class.
		/// </summary>
		/// <param name="name">The resource name.</param>
		/// <param name="uri">URI to the resource.</param>
		public ResourceAttachment(string name, string uri)
		{
			this.Name = name;
			this.Uri = uri;
		}

		/// <summary>
		/// Gets the URI to this resource
		/// </summary>
		[JsonProperty("uri")]
		public string Uri { get; private set; }

		/// <summary>
		/// Gets the resource name
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; private set; }

		/// <summary>
		/// Reads the "resources" object, keyed by group and then by resource name. Missing or
		/// non-object input gives an empty dictionary, and non-object groups and empty or
		/// non-string values are skipped.
		/// </summary>
		public static IReadOnlyDictionary<string, Dictionary<string, string>> Parse(JToken item)
		{
			// We assume resource files are placed here
			if (item is null || item.Type != JTokenType.Object)
			{
				return new Dictionary<string, Dictionary<string, string>>();
			}

			if (item["resources"] is null || item["resources"].Type != JTokenType.Object)
			{
				return new Dictionary<string, Dictionary<string, string>>();
			}

			var valueDictionary = new Dictionary<string, Dictionary<string, string>>();

			// An empty group object is kept as an empty entry rather than dropped.
			foreach (var resource in (JObject)item["resources"])
			{
				if (resource.Value.Type == JTokenType.Object)
				{
					var groupDictionary = new Dictionary<string, string>();
					valueDictionary.Add(resource.Key, groupDictionary);

					foreach (var value in (JObject)resource.Value)
					{
						if (value.Value.Type == JTokenType.String && !string.IsNullOrEmpty(value.Value.ToObject<string>()))
						{
							groupDictionary.Add(value.Key, value.Value.ToObject<string>());
						}
					}
				}
			}

			return valueDictionary;
		}
    }
}
