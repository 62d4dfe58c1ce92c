/*
 * Describes a stored bundle read from JSON. Opt-in serialization maps only attributed members, so
 * the computed display name is never written.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Bundle {

	[JsonObject(MemberSerialization.OptIn)]
	public class RalretraBoxBundleModel {
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("metadata")]
		public Metadata Metadata { get; set; }

		[JsonProperty("releasenotes")]
		public string ReleaseNotes { get; set; }

		[JsonProperty("blob")]
		public string Blob { get; set; }

		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("size")]
		public long Size { get; set; }

		[JsonProperty("state")]
		public BundleState State { get; set; }

		/// <summary>
		/// Returns empty when the metadata's unique descriptive name is null or empty or Name is
		/// null. E.g. "123_Main_Board" gives "Main Board": the first underscore part is dropped.
		/// </summary>
		public string UniqueDescriptiveNameFormatted {
			get {
				if (string.IsNullOrEmpty(Metadata?.UniqueDescriptiveName) || Name == null) return string.Empty;

				// Remove article number and revision and any potential underscores afterwards.
				var formattedName = Name.Length == 0 ? Metadata.UniqueDescriptiveName : Metadata.UniqueDescriptiveName.Replace(Name, "");
				// Splits the full descriptive name, not the Replace result; with no underscore,
				// e.g. "Board" and Name "Bo", the Replace result "ard" is kept.
				var splittedName = new List<string>(Metadata.UniqueDescriptiveName.Split('_'));
				if (splittedName.Count > 1) {
					splittedName.RemoveAt(0);
					formattedName = string.Join(" ", splittedName);
				}

				// E.g. "123_" splits to "123" and "", leaving an empty join, so the full name is
				// returned.
				if (string.IsNullOrWhiteSpace(formattedName))
					formattedName = Metadata.UniqueDescriptiveName;

				return formattedName;
			}
		}

		[JsonProperty("tags")]
		public List<string> Tags { get; private set; }

		[JsonProperty("supportedDevices")]
		public string[] SupportedDevices { get; private set; }

		[JsonProperty("stateHistory")]
		public List<StateHistory> StateHistory { get; set; }

		[JsonProperty("_ts")]
		public long TimeStamp { get; set; }
	}
}
