/*
 * Maps each known MowerCloneFileType to the dot-separated name that TryGetCloneFileType accepts.
 * It also lists every enum value except Unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalveLor.Robotics.Cloud.MowerClones;

public static class MowerCloneFileTypeExtensions
{
	private static MowerCloneFileType[] _allTypes;

	public static string ToAttributeFileName(this MowerCloneFileType fileType)
	{
		return fileType switch
		{
			MowerCloneFileType.CurrentSite => "SiteManager.CurrentSite",
			MowerCloneFileType.Sites => "SiteManager.Sites",
			MowerCloneFileType.MowerApi => "MowerApi",
			_ => throw new ArgumentOutOfRangeException(nameof(fileType), fileType, null)
		};
	}

	public static IEnumerable<MowerCloneFileType> GetAll()
	{
		// The array is built on the first call and then reused. Every caller gets the same array
		// instance.
		if (_allTypes == null)
			_allTypes = Enum.GetValues(typeof(MowerCloneFileType))
								.Cast<MowerCloneFileType>()
								.Where(mc => mc != MowerCloneFileType.Unknown)
								.ToArray();
		return _allTypes;
	}
}
