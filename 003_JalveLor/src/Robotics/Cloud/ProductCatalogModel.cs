/*
 * Plain JSON data shapes for a product catalog. The root lists models, user settings, error codes,
 * host messages, accessories and feature configurations. A development variant adds assertions,
 * release notes and category lookups. Separate classes describe sensor, motor, setting, accessory,
 * state field and override entries. Newtonsoft maps each property by its JsonProperty name. Enum
 * fields marked with StringEnumConverter are read and written as member names rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using JalveLor.TestSuite;

namespace JalveLor.Robotics.Cloud
{
	public class ProductCatalogModel
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("models")]
		public IList<DeviceModel> Models { get; set; }

		[JsonProperty("usersettings")]
		public IList<UserSetting> UserSettings { get; set; }

		[JsonProperty("errorCodes")]
		public IList<MowerErrorCode> MowerErrorCodes { get; set; }

		[JsonProperty("hostMessages")]
		public IList<HostMessage> HostMessages { get; set; }

		[JsonProperty("accessories")]
		public IList<Accessory> Accessories { get; set; }

		[JsonProperty("featureConfigs")]
		public IList<FeatureConfigurations> FeatureConfigurations { get; set; }
	}

	/// <summary>
	/// Deserializing into this derived type reads both the base and the extra keys. Deserializing
	/// into the base class ignores baseAsserts, releasenotes and categoryLookups.
	/// </summary>
	public class ProductCatalogModelDev : ProductCatalogModel
	{
		public ProductCatalogModelDev()
		{

		}

		[JsonProperty("baseAsserts")]
		public IList<Assertion> BaseAsserts { get; set; }

		[JsonProperty("releasenotes")]
		public string ReleaseNotes { get; set; }

		[JsonProperty("categoryLookups")]
		public IList<CategoryLookup> CategoryLookups { get; set; }
	}

	public class CollisionSensor
	{
		[JsonProperty("pos")]
		public string Pos { get; set; }

		/// <summary>
		/// Keys absent from the JSON leave their defaults, such as 0 here or null for strings and
		/// lists.
		/// </summary>
		[JsonProperty("bit")]
		public int Bit { get; set; }

		/// <summary>
		/// Read and written as the enum member name, so an unknown name makes deserialization fail.
		/// </summary>
		[JsonProperty("detectionDirection")]
		[JsonConverter(typeof(StringEnumConverter))]
		public CollisionDetectionDirection DetectionDirection { get; set; }
	}

	public class LiftSensor
	{
		[JsonProperty("pos")]
		public string Pos { get; set; }

		[JsonProperty("bit")]
		public int Bit { get; set; }
	}

	public class LoopSensor
	{
		[JsonProperty("pos")]
		public string Pos { get; set; }

		[JsonProperty("letter")]
		public string Letter { get; set; }
	}

	public class TiltSensor
	{
		[JsonProperty("pos")]
		public string Pos { get; set; }

		[JsonProperty("letter")]
		public string Letter { get; set; }
	}

	public class CuttingMotor
	{
		[JsonProperty("pos")]
		public string Pos { get; set; }

		[JsonProperty("letter")]
		public string Letter { get; set; }

		[JsonProperty("speed")]
		public int Speed { get; set; }
	}

	public class Setting
	{
		[JsonProperty("key")]
		public string Key { get; set; }

		[JsonProperty("title")]
		public string Title { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }
	}

	public class UserSetting
	{
		[JsonProperty("key")]
		public string Key { get; set; }

		[JsonProperty("title")]
		public string Title { get; set; }

		[JsonProperty("settings")]
		public IList<Setting> Settings { get; set; }
	}

	public class WheelMotorType
	{
		[JsonProperty("type")]
		public int Type { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("isNewType")]
		public bool IsNewType { get; set; }
	}

	public class Accessory
	{
		[JsonProperty("deviceGroup")]
		public int DeviceGroup { get; set; }

		/// <summary>
		/// The JSON key model maps to ModelName, unlike most other properties, whose names match
		/// their keys.
		/// </summary>
		[JsonProperty("model")]
		public string ModelName { get; set; }

		[JsonProperty("type")]
		public int Type { get; set; }

		[JsonProperty("variant")]
		public int Variant { get; set; }

		[JsonProperty("brand")]
		public string Brand { get; set; }

		/// <summary>
		/// Each entry names a field and its StateFieldType.
		/// </summary>
		[JsonProperty("requiredProductionStateFields")]
		public List<StateField> RequiredProductionStateFields { get; set; }

		[JsonProperty("productnumbers")]
		public IList<string> ProductNumbers { get; set; }

		[JsonProperty("platform")]
		public string Platform { get; set; }
	}

	public class ConfigurationOverrides
	{
		[JsonProperty("property")]
		public string Property { get; set; }

		/// <summary>
		/// Pairs a named property with a boolean and a From–To DateTime window. Missing dates
		/// deserialize as DateTime.MinValue.
		/// </summary>
		[JsonProperty("value")]
		public bool Value { get; set; }

		[JsonProperty("from")]
		public DateTime From { get; set; }

		[JsonProperty("to")]
		public DateTime To { get; set; }
	}

	public class WheelMotorTypeOverride
	{
		/// <summary>
		/// Same From–To window shape as ConfigurationOverrides, but it carries an int, the same
		/// type as WheelMotorType.Type.
		/// </summary>
		[JsonProperty("wheelMotorType")]
		public int WheelMotorType { get; set; }

		[JsonProperty("from")]
		public DateTime From { get; set; }

		[JsonProperty("to")]
		public DateTime To { get; set; }
	}

	public class StateField
	{
		[JsonProperty("field")]
		public string Field { get; set; }

		/// <summary>
		/// Read and written by member name, like DetectionDirection on CollisionSensor.
		/// </summary>
		[JsonProperty("type")]
		[JsonConverter(typeof(StringEnumConverter))]
		public StateFieldType Type { get; set; }
	}
}
