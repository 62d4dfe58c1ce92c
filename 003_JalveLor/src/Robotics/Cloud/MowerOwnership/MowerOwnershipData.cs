/*
 * JSON shapes for mower ownership: teams with member emails and group ids, a user's personal group
 * and team ids, and a minimal group record.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.MowerOwnership;

public class MowerOwnershipTeamModel
{
	[JsonProperty("id")]
	public Guid TeamId { get; set; }
	
	[JsonProperty("name")]
	public string TeamName { get; set; }

	/// <summary>
	/// No initializer, so this stays null when the key is missing from the JSON.
	/// </summary>
	[JsonProperty("userEmails")]
	public List<string> UserEmails { get; set; } 
	
	[JsonProperty("groupIds")]
	public List<Guid> GroupIds { get; set; }
	
	[JsonProperty("isUserTeam")]
	public bool IsUserTeam { get; set; }
}

/// <summary>
/// No JsonProperty attributes, so the JSON keys are the C# names Email, PersonalGroupId and
/// PersonalTeamId.
/// </summary>
public class MowerOwnershipUserModel
{
	public string Email { get; set; }
	public Guid PersonalGroupId { get; set; }
	public Guid PersonalTeamId { get; set; }
}

public class SimpleGroup
{
	[JsonProperty("id")]
	public Guid Id { get; set; }
	
	[JsonProperty("name")]
	public string Name { get; set; }
	
	[JsonProperty("isUserGroup")]
	public bool IsUserGroup { get; set; }
}
