/*
 * Installation outcomes whose serialized text comes from the EnumMember values rather than the C#
 * member names.
 */
using System.Runtime.Serialization;

namespace JalveLor.Robotics.Models.PublicMessage;

/// <summary>
/// Result of an installation operation.
/// </summary>
public enum InstallationResult
{
    /// <summary>
    /// Unknown is 0, the enum's default, so an unset result reads as Unknown.
    /// </summary>
    [EnumMember(Value = "IINSTALLER_RESULT_UNKNOWN")]
    Unknown,

    [EnumMember(Value = "IINSTALLER_RESULT_OK")]
    Ok,

    [EnumMember(Value = "IINSTALLER_RESULT_ERROR")]
    Error,

    [EnumMember(Value = "IINSTALLER_RESULT_ERROR_HIGH_PRIO")]
    HighPriorityError,
}
