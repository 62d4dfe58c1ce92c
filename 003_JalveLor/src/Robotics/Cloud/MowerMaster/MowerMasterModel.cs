/*
 * Status snapshot of one mower, returned in a list by
 * MowerMasterService.GetMowerMasterDataBySerialNumber. It covers battery, activity, state and
 * mode, error code, position, next start, override settings and lona scan fields. The enum fields
 * are read and written as strings.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.MowerInterface;

namespace JalveLor.Robotics.Cloud.MowerMaster;

public class MowerMasterModel
{
	[JsonProperty("timeStamp")]
	public DateTime TimeStamp { get; set; }
	[JsonProperty("batteryLevel")]
	public long BatteryLevel { get; set; }
	/// <summary>
	/// This is a long here, while the service's lookup method takes an int serial number.
	/// </summary>
	[JsonProperty("serialNumber")]
	public long SerialNumber { get; set; }
	[JsonProperty("swPackageVersion")]
	public string SwPackageVersion { get; set; }
	/// <summary>
	/// StringEnumConverter writes the enum member name. On reading, the text must match a
	/// MowerActivity member name, or deserialization fails.
	/// </summary>
	[JsonProperty("mowerActivity")]
	[JsonConverter(typeof(StringEnumConverter))]
	public MowerActivity MowerActivity { get; set; }
	[JsonProperty("errorCode")]
	public string ErrorCode { get; set; }
	[JsonProperty("errorCodeNumeric")]
	public int ErrorCodeNumeric { get; set; }
	/// <summary>
	/// Nullable, so a missing key stays null rather than false.
	/// </summary>
	[JsonProperty("isErrorConfirmable")]
	public bool? IsErrorConfirmable { get; set; }
	[JsonProperty("modeOfOperation")]
	[JsonConverter(typeof(StringEnumConverter))]
	public ModeOfOperation ModeOfOperation { get; set; }
	[JsonProperty("mowerState")]
	[JsonConverter(typeof(StringEnumConverter))]
	public MowerState MowerState { get; set; }
	[JsonProperty("latitude")]
	public double Latitude { get; set; }
	[JsonProperty("longitude")]
	public double Longitude { get; set; }
	[JsonProperty("nextStartTime")]
	public DateTime NextStartTime { get; set; }
	[JsonProperty("overrideAction")]
	public string OverrideAction { get; set; }
	/// <summary>
	/// These override fields are nullable and stay null when the JSON leaves them out.
	/// </summary>
	[JsonProperty("overrideDuration")]
	public long? OverrideDuration { get; set; }
	[JsonProperty("overrideMissionId")]
	public long? OverrideMissionId { get; set; }
	[JsonProperty("overrideStartTime")]
	public DateTime? OverrideStartTime { get; set; }
	[JsonProperty("lonaState")]
	public string LonaState { get; set; }
	[JsonProperty("lonaScanProgress")]
	public long? LonaScanProgress { get; set; }
}
