/*
 * Defines the JSON shapes for a clone group and the mower clones it holds, read and written with
 * Newtonsoft.Json. CloneGroup adds the clone list to CloneGroupMetadata. Each MowerClone points to
 * a stored blob by id and path, and carries its checksum and format. TryGetCloneFileType turns a
 * clone's Name into a MowerCloneFileType. It accepts both the "." and "/" separator forms, and
 * ToAttributeFileName in MowerCloneFileTypeExtensions maps the type back.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using JalveLor.Exceptions;

namespace JalveLor.Robotics.Cloud.MowerClones;

public class CloneGroup: CloneGroupMetadata
{
	[JsonProperty("mowerClones")]
	public List<MowerClone> MowerClones { get; set; } = new List<MowerClone>();
}

public class CloneGroupMetadata
{
	[JsonProperty("id")]
	public Guid Id { get; init; }
	
	/// <summary>
	/// This property has no JsonProperty attribute, so Newtonsoft uses its C# name "CloneGroupType"
	/// as the key.
	/// </summary>
	public CloneGroupType CloneGroupType { get; set; }
	
	[JsonProperty("dateTime")]
	public DateTime DateTime { get; init; }
	
	[JsonProperty("serialNumber")]
	public int SerialNumber { get; init; }
	
	[JsonProperty("name")]
	public string? Name { get; set; }
}

public class MowerClone
{
	[JsonProperty("id")]
	public Guid Id { get; set; }

	[JsonProperty("partition")]
	public string? Partition { get; set; }

	[JsonProperty("name")]
	public string Name { get; set; }

	[JsonProperty("creationDate")]
	public DateTime CreationDate { get; set; }

	[JsonProperty("serialNumber")]
	public int SerialNumber { get; set; }

	[JsonProperty("blobId")]
	public Guid BlobId { get; set; }

	[JsonProperty("blobPath")]
	public string BlobPath { get; set; }

	[JsonProperty("checksum")]
	public string Checksum { get; set; }

	/// <summary>
	/// Alias that reads and writes Format. Both keys are serialized with the same value. On
	/// deserialization, whichever of "formattedAs" or "format" is read last sets Format.
	/// </summary>
	[Obsolete("Legacy property, use Format instead")]
	[JsonProperty("formattedAs")]
	public MowerCloneFormat FormattedAs
	{
		get => Format;
		set => Format = value;
	}
	
	
	[JsonProperty("format")]
	public MowerCloneFormat Format { get; set; }
	
	[JsonProperty("ralretraVersion")]
	public string RalretraVersion { get; set; }

	/// <summary>
	/// Marked obsolete with error set to true, so any call fails to compile. Unlike
	/// TryGetCloneFileType, it throws for "MowerApi".
	/// </summary>
	[Obsolete("Use TryGetCloneFileType instead", true)]
	public MowerCloneFileType GetCloneFileType()
	{
		switch (Name)
		{
			case "SiteManager.CurrentSite":
			case "SiteManager/CurrentSite":
				return MowerCloneFileType.CurrentSite;
			case "SiteManager.Sites":
			case "SiteManager/Sites":
				return MowerCloneFileType.Sites;
			default:
				throw new JalveLorArgumentException($"Could not convert {Name} to a MowerCloneFileType");
		}
	}

	/// <summary>
	/// The match is case-sensitive. For example, "SiteManager/Sites" gives Sites and returns true,
	/// while "sitemanager.sites", a null Name or any other text gives Unknown and returns false.
	/// </summary>
	public bool TryGetCloneFileType(out MowerCloneFileType type)
	{
		switch (Name)
		{
			case "SiteManager.CurrentSite":
			case "SiteManager/CurrentSite":
				type = MowerCloneFileType.CurrentSite;
				break;
			case "SiteManager.Sites":
			case "SiteManager/Sites":
				type = MowerCloneFileType.Sites;
				break;
			case "MowerApi":
				type = MowerCloneFileType.MowerApi;
				break;
			default:
				type = MowerCloneFileType.Unknown;
				return false;
		}

		return true;
	}
}
