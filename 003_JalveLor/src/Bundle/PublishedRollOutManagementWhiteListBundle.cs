/*
 * Adds whitelist data to the bundle model; under opt-in serialization only attributed members
 * reach JSON.
 */
using Newtonsoft.Json;
using JalveLor.Robotics.RollOutManagement.Models;

namespace JalveLor.Bundle;

[JsonObject(MemberSerialization.OptIn)]
public class PublishedRollOutManagementWhiteListBundle : RalretraBoxBundleModel {
	[JsonProperty("whitelistData")]
	public RollOutManagementWhitelist WhitelistData { get; set; }
}
