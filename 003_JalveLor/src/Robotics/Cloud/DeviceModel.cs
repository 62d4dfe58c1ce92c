using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using JalveLor;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.Cloud
{
    /// <summary>
    ///     Class containing the model data from the product catalog API. Does not contain the
    ///     meta details (first and last revision date) or revision number.
    ///     Use <see cref="ProductCatalogService" /> to obtain the data.
    /// </summary>
    [DebuggerDisplay(value: "Model: {ModelName}")]
    public class DeviceModel
    {
        /// <summary>
        /// Special name for the mainboard that the model uses.
        /// </summary>
        [JsonProperty(propertyName: "mainBoardType")]
        public string MainBoardType { get; set; }

        /// <summary>Name of the model.</summary>
        [JsonProperty(propertyName: "model")]
        public string ModelName { get; set; }

        /// <summary>Model type. Is a product-specific integer.</summary>
        [JsonProperty(propertyName: "type")]
        public int Type { get; set; }

        /// <summary>Variant of the model. Is a product-specific integer.</summary>
        [JsonProperty(propertyName: "variant")]
        public int Variant { get; set; }

        /// <summary>Brand of the model.</summary>
        [JsonProperty(propertyName: "brand")]
        public string Brand { get; set; }

        /// <summary>Platform used for the model.</summary>
        [JsonProperty(propertyName: "platform")]
        public string Platform { get; set; }

        /// <summary>Indicates if the model has demo mode.</summary>
        [JsonProperty(propertyName: "hasDemoMode")]
        public bool HasDemoMode { get; set; }

        /// <summary>Indicates if the versus model has charge cycle limit (modem).</summary>
        [JsonProperty(propertyName: "hasResetChargeCycles")]
        public bool HasResetChargeCycles { get; set; }

        /// <summary>Indicates if the model can overrided loop sensor detection (zone function).</summary>
        [JsonProperty(propertyName: "canOverrideLoopDetection")]
        public bool CanOverrideLoopDetection { get; set; }

        /// <summary>Indicates if the model has loop sensitivity settings (modem).</summary>
        [JsonProperty(propertyName: "hasLoopSensitivity")]
        public bool HasLoopSensitivity { get; set; }

        /// <summary>Indicates if the model has automatic passage (modem).</summary>
        [JsonProperty(propertyName: "hasAutomaticPassageHandling")]
        public bool HasAutomaticPassageHandling { get; set; }

        /// <summary>Indicates if the model has HID (actually relates to keypad-operated models).</summary>
        [JsonProperty(propertyName: "hasHid")]
        public bool HasHid { get; set; }

        /// <summary>Indicates if the model has advanced slope controls.</summary>
        [JsonProperty(propertyName: "hasAdvancedSlopeControl")]
        public bool HasAdvancedSlopeControl { get; set; }

        /// <summary>Indicates if the model can override the US sensor (TGR Determination).</summary>
        [JsonProperty(propertyName: "canOverrideUltrasonic")]
        public bool CanOverrideUltrasonic { get; set; }

        /// <summary>Indicate whether it can override obstacle avoidance (TGR Determination). </summary>
        [JsonProperty(propertyName: "HasOverrideObstacleAvoidance")]
        public bool HasOverrideObstacleAvoidance { get; set; }

        /// <summary>Indicate whether has able to override object sensor. </summary>
        [JsonProperty(propertyName: "HasOverrideObjectSensor")]
        public bool HasOverrideObjectSensor { get; set; }

        /// <summary>Indicates if the model has settings for disabling charging supervision (ChargingSupervisionSettings in Service Menu). </summary>
        [JsonProperty(propertyName: "hasDisableChargingSupervision")]
        public bool HasDisableChargingSupervision { get; set; }

        /// <summary>Indicates if the model has garden shape settings (GardenShapeInSchedule and NarrowEntranceOptimization in Service Menu). </summary>
        [JsonProperty(propertyName: "hasGardenShapeSettings")]
        public bool HasGardenShapeSettings { get; set; }

        /// <summary>Indicates if model have the option to calibrate the guide (Digital guide calibration) </summary>
        [JsonProperty(propertyName: "canCalibrateGuide")]
        public bool CanCalibrateGuide { get; set; }

        /// <summary>Indicates if model have the the option to calibrated different lifting mechanics (HasLiftSensorCalibration). </summary>
        [JsonProperty(propertyName: "canCalibrateLiftSensor")]
        public bool CanCalibrateLiftSensor { get; set; }

        /// <summary>Indicates if the model has clone mower (modem).</summary>
        [JsonProperty(propertyName: "hasCloneMower")]
        public bool HasCloneMower { get; set; }


        /// <summary>Generation of the platform used by the model.</summary>
        [JsonProperty(propertyName: "generation")]
        [JsonConverter(converterType: typeof(StringEnumConverter))]
        public Enumerations.Generation Generation { get; set; }

        /// <summary>Describes the type of keypad used in the model.</summary>
        [JsonProperty(propertyName: "keypadType")]
        public KeypadType KeypadType { get; set; }

        /// <summary>Product postfix for the model.</summary>
        [JsonProperty(propertyName: "modelPostfix")]
        public string? ModelPostfix { get; set; }

        /// <summary>Indicates if the model has a stop button.</summary>
        [JsonProperty(propertyName: "hasStopButton")]
        public bool HasStopButton { get; set; }

        /// <summary>Indicates how many resets that the model can handle from loop sensor.</summary>
        [JsonProperty(propertyName: "numberOfLoopSensors")]
        public int NumberOfLoopSensors { get; set; }

        /// <summary>Indicates how many guides that is valid for the model.</summary>
        [JsonProperty(propertyName: "numberOfGuides")]
        public int NumberOfGuides { get; set; }

        /// <summary>Maximum speed for the cutting motor.</summary>
        [JsonProperty(propertyName: "cuttingMotorSpeed")]
        [Obsolete(message: "Replaced by the cutting motor speed in the cutting motors list.")]
        public int CuttingMotorSpeed { get; set; }

        /// <summary>Indicates if the model has a height motor.</summary>
        [JsonProperty(propertyName: "hasCuttingHeightMotor")]
        public bool HasCuttingHeightMotor { get; set; }

        /// <summary>Indicates if the model has HMI.</summary>
        [JsonProperty(propertyName: "hasVisibleHMI")]
        public bool HasVisibleHMI { get; set; }

        /// <summary>Indicates whether model has a battery pack B.</summary>
        [JsonProperty(propertyName: "hasBatteryB")]
        public bool HasBatteryB { get; set; }

        /// <summary>Indicates whether the model have a rtk module.</summary>
        [JsonProperty(propertyName: "hasRtk")]
        public bool HasRtk { get; set; }

        /// <summary>Indicates whether the model have a radar.</summary>
        [JsonProperty(propertyName: "hasRadar")]
        public bool HasRadar { get; set; }

        /// <summary>Indicates whether model have a comboard.</summary>
        [JsonProperty(propertyName: "hasComBoard")]
        public bool HasComBoard { get; set; }

        /// <summary>Indicates whether model have an ultrasonic sensor.</summary>
        [JsonProperty(propertyName: "hasUltrasonic")]
        public bool HasUltrasonic { get; set; }

        /// <summary>Indicates whether model have headlights.</summary>
        [JsonProperty(propertyName: "hasHeadlights")]
        public bool HasHeadlights { get; set; }

        /// <summary>Indicates whether model have taillights.</summary>
        [JsonProperty(propertyName: "hasTaillights")]
        public bool HasTaillights { get; set; }

        /// <summary>Indicates wether model have bluetooth.</summary>
        [JsonProperty(propertyName: "hasBle")]
        public bool HasBle { get; set; }

        /// <summary>Indicates whether model has wifi card installed.</summary>
        [JsonProperty(propertyName: "hasWifi")]
        public bool HasWifi { get; set; }

        /// <summary>Indicates if the model is a smart charging station.</summary>
        [JsonProperty(propertyName: "hasSmartChargingStation")]
        public bool HasSmartChargingStation { get; set; }

        /// <summary>Indicates if the model has a siren.</summary>
        [JsonProperty(propertyName: "hasSiren")]
        public bool HasSiren { get; set; }

        /// <summary>Indicates if the model has a folding sensor. (if model is able to double mow)</summary>
        [JsonProperty(propertyName: "HasFoldingSensor")]
        public bool HasFoldingSensor { get; set; }

        /// <summary>Indicates if the model has a peripheryotor.</summary>
        [JsonProperty(propertyName: "hasEdgeCuttingMotor")]
        public bool HasEdgeCuttingMotor { get; set; }

        /// <summary>Indicates if the model has the post assembly calibration option.</summary>
        [JsonProperty(propertyName: "hasPostAssemblyCalibration", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool HasPostAssemblyCalibration { get; set; }

        /// <summary>Indicates if the model needs secure comm.</summary>
        [JsonProperty(propertyName: "hasSecureConfig", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool HasSecureConfig { get; set; }

        /// <summary>Indicates if the model has a status LED that we can control.</summary>
        [JsonProperty(propertyName: "hasStatusLed", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool HasStatusLed { get; set; }

        /// <summary>Indicates if the model has a switching strip sensor (that can be calibrated)</summary>
        [JsonProperty(propertyName: "hasSwitchingStripSensor", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool HasSwitchingStripSensor { get; set; }

        /// <summary>Indicates if the model has a jog wheel.</summary>
        [JsonProperty(propertyName: "hasJogWheel", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool HasJogWheel { get; set; }

        /// <summary>Defines the number of installed drive wheel motors.</summary>
        [JsonProperty(propertyName: "numberOfWheelMotors", DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(value: 1)]
        public int NumberOfWheelMotors { get; set; }

        /// <summary>Indicates whether model has an angular sensor.</summary>
        [JsonProperty(propertyName: "hasAngularSensor", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool HasAngularSensor { get; set; }

        /// <summary>Charging current limit for the model. (amps)</summary>
        [JsonProperty(propertyName: "chargingCurrentLimit")]
        public int ChargingCurrentLimit { get; set; }

        /// <summary>Wheel motor types are the debug information on hardware versus motor type.</summary>
        [JsonProperty(propertyName: "wheelmotortypes")]
        public IList<WheelMotorType> WheelMotorTypes { get; set; }

        /// <summary>The different types of collision sensors.</summary>
        [JsonProperty(propertyName: "collisionsensors")]
        public IList<CollisionSensor> CollisionSensors { get; set; }

        /// <summary>Different types of lift sensors.</summary>
        [JsonProperty(propertyName: "liftsensors")]
        public IList<LiftSensor> LiftSensors { get; set; }

        /// <summary>A selection of assertions for the model.</summary>
        [JsonProperty(propertyName: "asserts")]
        public IList<TestSuite.Assertion> Asserts { get; set; }

        /// <summary>Information about the loop sensors in the model.</summary>
        [JsonProperty(propertyName: "loopsensors")]
        public IList<LoopSensor> LoopSensors { get; set; }

        /// <summary>Information about the cutting motor.</summary>
        [JsonProperty(propertyName: "cuttingmotors")]
        public IList<CuttingMotor> CuttingMotors { get; set; }

        /// <summary>Different types of tilt sensors for the model.</summary>
        [JsonProperty(propertyName: "tiltsensors")]
        public IList<TiltSensor> TiltSensors { get; set; }

        /// <summary>Role information for the network.</summary>
        [JsonProperty(propertyName: "nodes")]
        public IList<NodeInfo> Nodes { get; set; }

        /// <summary>Role information for the network.</summary>
        [JsonProperty(propertyName: "AccessoriesNodes")]
        public IList<NodeInfo> AccessoriesNodes { get; set; }


        /// <summary>Indicates if the model has a keypad at all. </summary>
        [JsonIgnore]
        public bool HasKeypad => KeypadType != KeypadType.None;

        /// <summary>Information about the different states of batteries in a mower.</summary>
        [JsonProperty(propertyName: "batteryInfo")]
        public BatteryInfo? BatteryInfo { get; set; }

        /// <summary>
        /// Positions of the ultrasonic sensors; left null when the JSON has no
        /// "ultrasonicSensorPositions" key, since no initializer is set.
        /// </summary>
        [JsonProperty(propertyName: "ultrasonicSensorPositions")]
        public List<UltrasonicSensorPosition> UltrasonicSensorPositions { get; set; }

        /// <summary>Place holder for additional properties (not in list above) in the JSON file</summary>
        [JsonExtensionData]
        public IDictionary<string, object>? AdditionalProperties { get; set; }

        /// <summary>Overrides for the configuration in the worn out FLASH</summary>
        [JsonProperty(propertyName: "configurationoverrides")]
        public IList<ConfigurationOverrides>? ConfigurationOverrides { get; set; }

        /// <summary>Wheel motor overrides for the configuration in the worn out FLASH</summary>
        [JsonProperty(propertyName: "wheelMotorTypeOverrides")]
        public IList<WheelMotorTypeOverride>? WheelMotorTypeOverrides { get; set; }

        /// <summary>
        /// Timeout for USB discovery, taken as is from the catalog; a missing key leaves it at
        /// zero. The JSON key starts with a capital letter, unlike most keys here.
        /// </summary>
        [JsonProperty(propertyName: "UsbDiscoverTimeout")]
        public int UsbDiscoverTimeout { get; set; }

        /// <summary>
        /// Timeout for BLE discovery, taken as is from the catalog; a missing key leaves it at
        /// zero. The JSON key starts with a capital letter as well.
        /// </summary>
        [JsonProperty(propertyName: "BleDiscoverTimeout")]
        public int BleDiscoverTimeout { get; set; }

        /// <summary>
        /// State fields that must be present for production; null when the key is absent.
        /// </summary>
        [JsonProperty(propertyName: "requiredProductionStateFields")]
        public List<StateField> RequiredProductionStateFields { set; get; }

        /// <summary>
        /// Product numbers mapped to this model. The initializer keeps it non-empty-safe when the
        /// key is missing, but a JSON null replaces it with null. Duplicates in the JSON collapse
        /// into one entry.
        /// </summary>
        [JsonProperty(propertyName: "productnumbers")]
        public HashSet<string> ProductNumbers { get; set; } = new HashSet<string>();

        /// <summary>
        /// Product model ids for this model, with the same null and duplicate rules as the product
        /// numbers above.
        /// </summary>
        [JsonProperty(propertyName: "productModelIds")]
        public HashSet<string> ProductModelIds { get; set; } = new HashSet<string>();

        /// <summary>
        /// Whether the model is released; false when the key is missing.
        /// </summary>
        [JsonProperty (propertyName: "released")]
        public bool Released { get; set; }

        /// <summary>Indicates if the model has the option to do the charging resistance test.</summary>
        [JsonProperty(propertyName: "hasChargingResistanceTest")]
        public bool HasChargingResistanceTest { get; set; }

        /// <summary>Indicates if the model can override the bounce sensor (TGR Determination).</summary>
        [JsonProperty(propertyName: "hasOverrideBounce")]
        public bool HasOverrideBounce { get; set; }

        /// <summary>Indicates if the model can have a fairway kit option. </summary>
        [JsonProperty(propertyName: "hasFairwayKit")]
        public bool HasFairwayKit { get; set; }

        /// <summary>Indicates if the model can have far field in tower option. </summary>
        [JsonProperty(propertyName: "hasFarFieldInTower")]
        public bool HasFarFieldInTower { get; set; }

        /// <summary>Indicates if the model have near field antenna. </summary>
        [JsonProperty(propertyName: "hasNearField")]
        public bool HasNearField { get; set; }

        /// <summary>Indicates if the model can perform an auto sync charging station calibration.</summary>
        [JsonProperty(propertyName: "canAutoSyncChargingStation")]
        public bool CanAutoSyncChargingStation { get; set; }

        /// <summary>Indicates the transport path width in millimeters.</summary>
        [JsonProperty(propertyName: "transportPathWidthMillimeters")]
        public TransportPathWidthMillimeters TransportPathWidthInMillimeters { get; set; }

        /// <summary>Indicates if the model haS toplights in the mower tower.</summary>
        [JsonProperty(propertyName: "hasToplights")]
        public bool HasToplights { get; set; }

        /// <summary>Indicates if the type of keypad supports doing the charging system test</summary>
        [JsonProperty(propertyName: "hasChargingSystemTest")]
        public bool HasChargingSystemTest { get; set; }

        /// <summary>Indicates if the model supports IMU calibration.</summary>
        [JsonProperty(propertyName: "hasImuCalibration")]
        public bool HasImuCalibration { get; set; }
    }
}
