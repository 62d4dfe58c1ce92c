using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using JalveLor.Robotics.Models;

namespace JalveLor.Robotics.Cloud.Devices
{
    /// <summary>
    /// Class that contains device annotations.
    /// </summary>
    public class Attributes
    {
        /// <summary>
        /// Type of device.
        /// </summary>
        /// <example>H450, H650, H750, H950, R550, R13 ,R16, R18, R22</example>
        [JsonProperty("mowerdevicetype")]
        public String DeviceType
        {
            // All values are kept as strings exactly as received. Nothing in this class parses or
            // validates them except through MowerBoard in TryAddBoard.
            get;
            set;
        }


        /// <summary>
        /// Device variant of device.
        /// </summary>
        /// <example>"AWD", "4WD","2WD",""</example>
        [JsonProperty("mowerdevicevariant")]
        public String DeviceVariant
        {
            get;
            set;
        }

        /// <summary>
        /// Wrong name of property devicetype.
        /// </summary>
        [JsonProperty("Model.deviceType")]
        private string ConfigWrongNameDeviceType
        {
            // The property is private, but the JsonProperty attribute still makes Newtonsoft.Json
            // deserialize into it.
            set
            {
                // This alias has only a setter, so Newtonsoft.Json fills it during deserialization
                // but never writes it back out. It fills DeviceType only while DeviceType is null
                // or empty. The outcome depends on key order in the JSON. If "mowerdevicetype"
                // comes first with a value, the alias is ignored. If the alias comes first, a
                // later "mowerdevicetype" still overwrites it, even with null or "".
                DeviceType = string.IsNullOrEmpty(DeviceType) ? value : DeviceType;
            }
        }

        /// <summary>
        /// Wrong name of device variant.
        /// </summary>
        [JsonProperty("Model.deviceVariant")]
        private string ConfigWrongNameDeviceVariant
        {
            set
            {
                // This follows the same rule as the DeviceType alias. DeviceVariant takes the
                // alias value only while it is still null or empty, and a later
                // "mowerdevicevariant" key overwrites whatever the alias wrote.
                DeviceVariant = string.IsNullOrEmpty(DeviceVariant) ? value : DeviceVariant;
            }
        }

        

        /// <summary>
        /// Type group of device.
        /// </summary>
        /// <example>"H", "R".</example>
        [JsonProperty("devicetypegroup")]
        public String DeviceTypeGroup
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("serialnumber")]
        public String Serialnumber
        {
            get;
            set;
        }

        /// <summary>
        /// Production date of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("mowerproductiontime")]
        public String ProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Product number of device. NB: Product number includes also some variant
        /// </summary>
        /// <example>976911903 / 976668201</example>
        [JsonProperty("productnumber")]
        public String ProductNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Hash code used to identify device variant on TFIS
        /// </summary>
        [JsonProperty("productionregistrationkey")]
        public String ProductRegistrationKey
        {
            get;
            set;
        }

        /// <summary>
        /// This is the short key "prk" for the production registration key. It fills
        /// ProductRegistrationKey only when that is still null or empty, and it is write-only, so
        /// "prk" is never serialized.
        /// </summary>
        [JsonProperty("prk")]
        private String ProductRegistrationKeyAlt
        {
            set
            {
                // A non-empty value from "productionregistrationkey" always wins over "prk" when
                // it is read first. If "prk" comes first, a later "productionregistrationkey"
                // replaces it, even with "".
                ProductRegistrationKey = String.IsNullOrEmpty(ProductRegistrationKey) ? value : ProductRegistrationKey;
            }
        }

        /// <summary>
        /// Pin code used to unlock device.
        /// </summary>
        /// <example>4321</example>
        [JsonProperty("pin")]
        public String PIN
        {
            get;
            set;
        }

        /// <summary>
        /// Country of origin for device.
        /// </summary>
        /// <example>"sv"</example>
        [JsonProperty("origin")]
        public String Origin
        {
            get;
            set;
        }

        /// <summary>
        /// Device encrypted pin 
        /// </summary>
        /// <example>5293efbcc0ece75e0be0c2d2f2409e23</example>
        [JsonProperty("encryptedpin")]
        public String EncryptedPin
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on the main board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("mainhid")]
        public String MainHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid on the main board of device.
        /// </summary>
        /// <example>0B006611010800244840716E</example>
        [JsonProperty("mainboarduid")]
        public String MainBoardUId
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number on main board of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("mainboardserialno")]
        public String MainBoardSerialNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Production date on main board of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("mainboardproduced")]
        public String MainBoardProduced
        {
            get;
            set;
        }

        /// <summary>
        /// Type of main board of device.
        /// </summary>
        /// <example>100, 120, 200</example>
        [JsonProperty("mainboardtype")]
        public String MainBoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of main board of device.
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("mainboardrevision")]
        public String MainBoardRevision
        {
            get;
            set;
        }

        /// <summary>
        ///Software version on main board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("mainsoftwareversion")]
        public String MainSoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build on main board of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("mainsoftwarebuildnr")]
        public String MainSoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version on main board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("mainbootversion")]
        public String MainBootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Sub software version, read from "subsoftwareversion". Nothing in this class uses it.
        /// </summary>
        [JsonProperty("subsoftwareversion")]
        public String SubSoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Sub software build number, read from "subsoftwarebuildnr".
        /// </summary>
        [JsonProperty("subsoftwarebuildnr")]
        public String SubSoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// MCU serial number, read from "mcuserialno". There is no fallback key for it.
        /// </summary>
        [JsonProperty("mcuserialno")]
        public String MCUSerialNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Uid on the MMI board of device.
        /// </summary>
        /// <example>0B006611010800244840716E</example>
        [JsonProperty("mmiboarduid")]
        public String MMIBoardUId
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number on MMI board of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("mmiboardserialno")]
        public String MMIBoardSerialNumber
        {
            get;
            set;
        }

        [JsonProperty("mmiboardserial")]
        private string MMIBoardSerialNumberAlt
        {
            set
            {
                // "mmiboardserial" is a fallback for "mmiboardserialno". It is used only when no
                // non-empty value has been set yet, and a later "mmiboardserialno" key replaces
                // it.
                MMIBoardSerialNumber = string.IsNullOrEmpty(MMIBoardSerialNumber) ? value : MMIBoardSerialNumber;
            }
        }

        /// <summary>
        /// Production date of MMI board of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("mmiboardproduced")]
        public String MMIBoardProduced
        {
            get;
            set;
        }

        [JsonProperty("mmiboardtime")]
        private String MMIBoardProducedAlt
        {
            set
            {
                // "mmiboardtime" is a fallback for "mmiboardproduced", with the same
                // first-non-empty rule. This production date is one of the values TryAddBoard
                // requires for the HMI fingerprint entry.
                MMIBoardProduced = String.IsNullOrEmpty(MMIBoardProduced) ? value : MMIBoardProduced;
            }
        }

        /// <summary>
        /// Type of MMI board of device.
        /// </summary>
        /// <example>100,120,200</example>
        [JsonProperty("mmiboardtype")]
        public String MMIBoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Software version on MMI board of device.
        /// </summary>
        /// <example>1.09,1.10</example>
        [JsonProperty("mmisoftwareversion")]
        public String MMISoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build on MMI board of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("mmisoftwareversionbuildnr")]
        public String MMISoftwareVersionBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot software version on MMI board of device.
        /// </summary>
        /// <example>1.09,1.10</example>
        [JsonProperty("mmibootsoftwareversion")]
        public String MMIBootSoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// MMI device type
        /// </summary>
        [JsonProperty("mmidevicetype")]
        public String MMIDeviceType
        {
            get;
            set;
        }

        /// <summary>
        /// MMI board revision number
        /// </summary>
        [JsonProperty("mmiboardrevision")]
        public String MMIBoardRevision
        {
            get;
            set;
        }

        /// <summary>
        /// MMI language variant
        /// </summary>
        [JsonProperty("mmilanguagevariant")]
        public String MMILanguageVariant
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on the communication board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("comboardhid")]
        public String ComBoardHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid on the communication board of device.
        /// </summary>
        /// <example>0B006611010800244840716E</example>
        [JsonProperty("comboarduid")]
        public String ComBoardUId
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number on the communication board of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("comboardserialno")]
        public String ComBoardSerialNumber
        {
            get;
            set;
        }

        [JsonProperty("comboardserial")]
        private string ComBoardSerialNumberAlt
        {
            set
            {
                // "comboardserial" is a fallback for "comboardserialno". It is used only while
                // ComBoardSerialNumber is null or empty.
                ComBoardSerialNumber = string.IsNullOrEmpty(ComBoardSerialNumber) ? value : ComBoardSerialNumber;
            }
        }

        /// <summary>
        ///Production date of communication board of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss"</example>
        [JsonProperty("comboardproductiontime")]
        public String ComBoardProduced
        {
            get;
            set;
        }

        [JsonProperty("comboardtime")]
        private String ComBoardProducedAlt
        {
            set
            {
                // "comboardtime" is a fallback for "comboardproductiontime". It is needed because
                // ComBoardProduced must be non-empty for the ComBoard fingerprint entry.
                ComBoardProduced = String.IsNullOrEmpty(ComBoardProduced) ? value : ComBoardProduced;
            }
        }

        /// <summary>
        /// Type of communication board of device.
        /// </summary>
        /// <example>100,120</example>
        [JsonProperty("comboardtype")]
        public String ComBoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Software version on communication board device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("comboardsoftwareversion")]
        public String ComBoardSoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build on communication board device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("comboardsoftwarebuildnr")]
        public String ComBoardSoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version on comm board device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("comboardbootversion")]
        public String ComBoardBootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of comm board device.
        /// </summary>
        /// <example>7, 5, 4</example>
        [JsonProperty("comboardrevision")]
        public string ComboardRevison
        {
            get;
            set;
        }

        /// <summary>
        /// Device IMEI no
        /// </summary>
        [JsonProperty("comboardimeino")]
        public string ComBoardIMEINo
        {
            get;
            set;
        }

        /// <summary>
        /// Device IMSI no
        /// </summary>
        [JsonProperty("comboardimsino")]
        public string ComBoardIMSINo
        {
            get;
            set;
        }

        /// <summary>
        /// Device Mac address 
        /// </summary>
        [JsonProperty("comboardmacaddress")]
        public string ComBoardMACAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Device SIM card ICCID no
        /// </summary>
        [JsonProperty("comboardiccidno")]
        public string ComBoardICCIDNo
        {
            get;
            set;
        }

        /// <summary>
        /// Device SIM card SGTIN no
        /// </summary>
        [JsonProperty("comboardsgtinno")]
        public string ComBoardSGTINNo
        {
            get;
            set;
        }

        /// <summary>
        /// Uid on the ultrasonic board of device.
        /// </summary>
        /// <example>0B006611010800244840716E</example>
        [JsonProperty("usboarduid")]
        public String USBoardUId
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number on ultrasonic board of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("usboardserialno")]
        public String USBoardSerialNumber
        {
            get;
            set;
        }

        [JsonProperty("usboardserial")]
        private string USBoardSerialNumberAlt
        {
            set
            {
                // "usboardserial" is a fallback for "usboardserialno", with the same
                // first-non-empty rule as the other aliases.
                USBoardSerialNumber = string.IsNullOrEmpty(USBoardSerialNumber) ? value : USBoardSerialNumber;
            }
        }

        /// <summary>
        /// Production date of ultrasonic board of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss"</example>
        [JsonProperty("usboardproductiontime")]
        public String USBoardProduced
        {
            get;
            set;
        }

        [JsonProperty("usboardtime")]
        private String USBoardProducedAlt
        {
            set
            {
                // "usboardtime" is a fallback for "usboardproductiontime". USBoardProduced must be
                // non-empty for the Ultrasonic fingerprint entry.
                USBoardProduced = String.IsNullOrEmpty(USBoardProduced) ? value : USBoardProduced;
            }
        }

        /// <summary>
        /// Type of ultrasonic board of device.
        /// </summary>
        /// <example>100, 120, 200</example>
        [JsonProperty("usboardtype")]
        public String USBoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of ultrasonic board of device.
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("usboardrevision")]
        public String USBoardRevision
        {
            get;
            set;
        }

        /// <summary>
        /// Software version of ultrasonic board of device .
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("usboardsoftwareversion")]
        public String USBoardSoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build of ultrasonic board of device .
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("usboardsoftwarebuildnr")]
        public String USBoardSoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version of ultrasonic board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("usboardbootversion")]
        public String USBoardBootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on the battery management board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("bmshid")]
        public String BMSHId
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on the battery of device.
        /// </summary>
        /// <example>G-1063</example>
        [JsonProperty("batteryhid")]
        public String BatteryHId
        {
            get;
            set;
        }

        /// <summary>
        /// The alias differs from "batteryhid" only in letter case. It fills BatteryHId only while
        /// that is null or empty, so whichever of the two keys first supplies a non-empty value is
        /// kept. An exception is when "batteryhid" comes later, in which case it overwrites.
        /// </summary>
        [JsonProperty("batteryHId")]
        private string BatteryHIdAlt
        {
            set
            {
                // When both spellings are present and non-empty, a later "batteryhid" replaces the
                // alias value. A later "batteryHId" never replaces a value that is already set.
                BatteryHId = string.IsNullOrEmpty(BatteryHId) ? value : BatteryHId;
            }
        }

        /// <summary>
        /// Uid on the RTK board of device.
        /// </summary>
        /// <example>0B006611010800244840716E</example>
        [JsonProperty("rtkuid")]
        public String RTKUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version on RTK board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("rtksoftwareversion")]
        public String RTKSoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build on RTK board of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("rtksoftwarebuildnr")]
        public String RTKSoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version on RTK board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("rtkbootversion")]
        public String RTKBootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of RTK board of device.
        /// </summary>
        /// <example>100, 120, 200</example>
        [JsonProperty("rtktype")]
        public String RTKType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of RTK board of device.
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("rtkrevision")]
        public String RTKRevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number on RTK board of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("rtkserialno")]
        public String RTKSerialNumber
        {
            get;
            set;
        }

        [JsonProperty("rtkserial")]
        private string RTKSerialNumberAlt
        {
            set
            {
                // "rtkserial" is a fallback for "rtkserialno". It is used only when
                // RTKSerialNumber has no non-empty value yet.
                RTKSerialNumber = string.IsNullOrEmpty(RTKSerialNumber) ? value : RTKSerialNumber;
            }
        }

        /// <summary>
        /// Production date of RTK board of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("rtkproductiontime")]
        public String RTKProductionTime
        {
            get;
            set;
        }

        [JsonProperty("rtktime")]
        private String RTKProductionTimeAlt
        {
            set
            {
                // "rtktime" is a fallback for "rtkproductiontime", with the same first-non-empty
                // rule.
                RTKProductionTime = string.IsNullOrEmpty(RTKProductionTime) ? value : RTKProductionTime;

            }
        }

        /// <summary>
        /// Hwid on the RTK board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("rtkhid")]
        public String RTKHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid on the Control Board Front of device.
        /// </summary>
        /// <example>0B006611010800244840716E</example>
        [JsonProperty("controlboardfrontuid")]
        public String ControlBoardFrontUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version on Control Board Front of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("controlboardfrontsoftwareversion")]
        public String ControlBoardFrontSoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build on Control Board Front of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("controlboardfrontsoftwarebuildnr")]
        public String ControlBoardFrontSoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version on Control Board Front of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("controlboardfrontbootversion")]
        public String ControlBoardFrontBootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of Control Board Front of device.
        /// </summary>
        /// <example>100, 120, 200</example>
        [JsonProperty("controlboardfronttype")]
        public String ControlBoardFrontType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of Control Board Front of device.
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("controlboardfrontrevision")]
        public String ControlBoardFrontRevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number on Control Board Front of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("controlboardfrontserialno")]
        public String ControlBoardFrontSerialNumber
        {
            get;
            set;
        }

        [JsonProperty("controlboardfrontserial")]
        private string ControlBoardFrontSerialNumberAlt
        {
            set
            {
                // "controlboardfrontserial" is a fallback for "controlboardfrontserialno". It is
                // used only while the serial number is null or empty.
                ControlBoardFrontSerialNumber = string.IsNullOrEmpty(ControlBoardFrontSerialNumber) ? value : ControlBoardFrontSerialNumber;
            }
        }

        /// <summary>
        /// Production date of Control Board Front of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("controlboardfrontproductiontime")]
        public String ControlBoardFrontProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on the Control Board Front board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("controlboardfronthid")]
        public String ControlBoardFrontHId
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number of cutting deck.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("cuttingdeckserialno")]
        public String CuttingDeckSerialNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Production date of cutting deck.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("cuttingdeckproductiontime")]
        public String CuttingDeckProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on the Cutting Deck board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("cuttingdeckhid")]
        public String CuttingDeckHId
        {
            get;
            set;
        }

        /// <summary>
        /// Type of cutting deck.
        /// </summary>
        /// <example>"H", "R", "GR".</example>
        [JsonProperty("cuttingdeckdevicetype")]
        public String CuttingDeckDeviceType
        {
            get;
            set;
        }

        /// <summary>
        /// Device variant of cutting deck.
        /// </summary>
        /// <example>"AWD", "4WD","2WD",""</example>
        [JsonProperty("cuttingdeckdevicevariant")]
        public String CuttingDeckDeviceVariant
        {
            get;
            set;
        }

        /// <summary>
        /// Type group of cutting deck.
        /// </summary>
        /// <example>"H", "R".</example>
        [JsonProperty("cuttingdeckdevicetypegroup")]
        public String CuttingDeckDeviceTypeGroup
        {
            get;
            set;
        }

        /// <summary>
        /// Product number of cutting deck. NB: Product number includes also some variant
        /// </summary>
        /// <example>976911903 / 976668201</example>
        [JsonProperty("cuttingdeckproductnumber")]
        public String CuttingDeckProductNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Uid on the Cutting Disk A board of device.
        /// </summary>
        /// <example>0B006611010800244840716E</example>
        [JsonProperty("cuttingdiskauid")]
        public String CuttingDiskAUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version on cutting disk board A of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("cuttingdiskasoftwareversion")]
        public String CuttingDiskASoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build on cutting disk board A of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("cuttingdiskasoftwarebuildnr")]
        public String CuttingDiskASoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version on Cutting Disk A board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("cuttingdiskabootversion")]
        public String CuttingDiskABootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of Cutting Disk A board of device.
        /// </summary>
        /// <example>100, 120, 200</example>
        [JsonProperty("cuttingdiskardtype")]
        public String CuttingDiskABoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of Cutting Disk A board of device
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("cuttingdiskarevision")]
        public String CuttingDiskABoardRevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number on Cutting Disk A board of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("cuttingdiskaserialno")]
        public String CuttingDiskABoardSerialNumber
        {
            get;
            set;
        }

        [JsonProperty("cuttingdiskaserial")]
        private string CuttingDiskABoardSerialNumberAlt
        {
            set
            {
                // "cuttingdiskaserial" is a fallback for "cuttingdiskaserialno", with the same
                // first-non-empty rule.
                CuttingDiskABoardSerialNumber = string.IsNullOrEmpty(CuttingDiskABoardSerialNumber) ? value : CuttingDiskABoardSerialNumber;
            }
        }

        /// <summary>
        /// Production date of Cutting Disk A board of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("cuttingdiskaproductiontime")]
        public String CuttingDiskABoardProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on Cutting Disk A board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("cuttingdiskahid")]
        public String CuttingDiskAHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid on the Cutting Disk B board of device.
        /// </summary>
        /// <example>0B006611010800244840716E</example>
        [JsonProperty("cuttingdiskbuid")]
        public String CuttingDiskBUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version on cutting disk board B of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("cuttingdiskbsoftwareversion")]
        public String CuttingDiskBSoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build on cutting disk board B of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("cuttingdiskbsoftwarebuildnr")]
        public String CuttingDiskBSoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version on Cutting Disk B board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("cuttingdiskbbootversion")]
        public String CuttingDiskBBootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of Cutting Disk B board of device.
        /// </summary>
        /// <example>100, 120, 200</example>
        [JsonProperty("cuttingdiskbrdtype")]
        public String CuttingDiskBBoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of Cutting Disk B board of device
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("cuttingdiskbrevision")]
        public String CuttingDiskBBoardRevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number on Cutting Disk B board of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("cuttingdiskbserialno")]
        public String CuttingDiskBBoardSerialNumber
        {
            get;
            set;
        }

        [JsonProperty("cuttingdiskbserial")]
        private string CuttingDiskBBoardSerialNumberAlt
        {
            set
            {
                // "cuttingdiskbserial" is a fallback for "cuttingdiskbserialno", with the same
                // first-non-empty rule.
                CuttingDiskBBoardSerialNumber = string.IsNullOrEmpty(CuttingDiskBBoardSerialNumber) ? value : CuttingDiskBBoardSerialNumber;
            }
        }

        /// <summary>
        /// Production date of Cutting Disk B board of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("cuttingdiskbproductiontime")]
        public String CuttingDiskBBoardProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on Cutting Disk B board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("cuttingdiskbhid")]
        public String CuttingDiskBHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid on the Cutting Disk C board of device.
        /// </summary>
        /// <example>0B006611010800244840716E</example>
        [JsonProperty("cuttingdiskcuid")]
        public String CuttingDiskCUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version on cutting disk board C of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("cuttingdiskcsoftwareversion")]
        public String CuttingDiskCSoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build on cutting disk board C of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("cuttingdiskcsoftwarebuildnr")]
        public String CuttingDiskCSoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version on Cutting Disk C board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("cuttingdiskcbootversion")]
        public String CuttingDiskCBootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of Cutting Disk C board of device.
        /// </summary>
        /// <example>100, 120, 200</example>
        [JsonProperty("cuttingdiskcrdtype")]
        public String CuttingDiskCBoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of Cutting Disk C board of device
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("cuttingdiskcrevision")]
        public String CuttingDiskCBoardRevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number on Cutting Disk C board of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("cuttingdiskcserialno")]
        public String CuttingDiskCBoardSerialNumber
        {
            get;
            set;
        }

        [JsonProperty("cuttingdiskcserial")]
        private string CuttingDiskCBoardSerialNumberAlt
        {
            set
            {
                // "cuttingdiskcserial" is a fallback for "cuttingdiskcserialno", with the same
                // first-non-empty rule.
                CuttingDiskCBoardSerialNumber = string.IsNullOrEmpty(CuttingDiskCBoardSerialNumber) ? value : CuttingDiskCBoardSerialNumber;
            }
        }

        /// <summary>
        /// Production date of Cutting Disk C board of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("cuttingdiskcproductiontime")]
        public String CuttingDiskCBoardProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on Cutting Disk C board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("cuttingdiskchid")]
        public String CuttingDiskCHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid cca_pb_a of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("loopauid")]
        public String LoopAUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version on cca_pb_a of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("loopasoftwareversion")]
        public String LoopASoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build on cca_pb_a of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("loopasoftwarebuildnr")]
        public String LoopASoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version on cca_pb_a of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("loopabootversion")]
        public String LoopABootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of cca_pb_a of device.
        /// </summary>
        /// <example>100, 120, 200</example>
        [JsonProperty("loopardtype")]
        public String LoopABoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of cca_pb_a of device.
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("looparevision")]
        public String LoopARevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number cca_pb_a of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("loopaserialno")]
        public String LoopASerialNumber
        {
            get;
            set;
        }

        [JsonProperty("loopaserial")]
        private string LoopASerialNumberAlt
        {
            set
            {
                // "loopaserial" is a fallback for "loopaserialno", with the same first-non-empty
                // rule.
                LoopASerialNumber = string.IsNullOrEmpty(LoopASerialNumber) ? value : LoopASerialNumber;
            }
        }

        /// <summary>
        /// Production date of cca_pb_a of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("loopaproductiontime")]
        public String LoopAProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on cca_pb_a of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("loopahid")]
        public String LoopAHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid cca_pb_b of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("loopbuid")]
        public String LoopBUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version on cca_pb_b of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("loopbsoftwareversion")]
        public String LoopBSoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build on cca_pb_b of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("loopbsoftwarebuildnr")]
        public String LoopBSoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version on cca_pb_b of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("loopbbootversion")]
        public String LoopBBootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of cca_pb_b of device.
        /// </summary>
        /// <example>100, 120, 200</example>
        [JsonProperty("loopbrdtype")]
        public String LoopBBoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of cca_pb_b of device.
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("loopbrevision")]
        public String LoopBRevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number cca_pb_b of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("loopbserialno")]
        public String LoopBSerialNumber
        {
            get;
            set;
        }

        [JsonProperty("loopbserial")]
        private string LoopBSerialNumberAlt
        {
            set
            {
                // "loopbserial" is a fallback for "loopbserialno", with the same first-non-empty
                // rule.
                LoopBSerialNumber = string.IsNullOrEmpty(LoopBSerialNumber) ? value : LoopBSerialNumber;
            }
        }

        /// <summary>
        /// Production date of cca_pb_b of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("loopbproductiontime")]
        public String LoopBProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on cca_pb_b of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("loopbhid")]
        public String LoopBHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid cca_pb_c of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("loopcuid")]
        public String LoopCUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version on cca_pb_c of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("loopcsoftwareversion")]
        public String LoopCSoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build on cca_pb_c of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("loopcsoftwarebuildnr")]
        public String LoopCSoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version on cca_pb_c of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("loopcbootversion")]
        public String LoopCBootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of cca_pb_c of device.
        /// </summary>
        /// <example>100, 120, 200</example>
        [JsonProperty("loopcrdtype")]
        public String LoopCBoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of cca_pb_c of device.
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("loopcrevision")]
        public String LoopCRevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number cca_pb_c of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("loopcserialno")]
        public String LoopCSerialNumber
        {
            get;
            set;
        }

        [JsonProperty("loopcserial")]
        private string LoopCSerialNumberAlt
        {
            set
            {
                // "loopcserial" is a fallback for "loopcserialno", with the same first-non-empty
                // rule.
                LoopCSerialNumber = string.IsNullOrEmpty(LoopCSerialNumber) ? value : LoopCSerialNumber;
            }
        }

        /// <summary>
        /// Production date of cca_pb_c of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("loopcproductiontime")]
        public String LoopCProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on cca_pb_c of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("loopchid")]
        public String LoopCHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid cca_pb_d of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("loopduid")]
        public String LoopDUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version on cca_pb_d of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("loopdsoftwareversion")]
        public String LoopDSoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build on cca_pb_d of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("loopdsoftwarebuildnr")]
        public String LoopDSoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version on cca_pb_d of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("loopdbootversion")]
        public String LoopDBootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of cca_pb_d of device.
        /// </summary>
        /// <example>100, 120, 200</example>
        [JsonProperty("loopdrdtype")]
        public String LoopDBoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of cca_pb_d of device.
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("loopdrevision")]
        public String LoopDRevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number cca_pb_d of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("loopdserialno")]
        public String LoopDSerialNumber
        {
            get;
            set;
        }

        [JsonProperty("loopdserial")]
        private string LoopDSerialNumberAlt
        {
            set
            {
                // "loopdserial" is a fallback for "loopdserialno", with the same first-non-empty
                // rule.
                LoopDSerialNumber = string.IsNullOrEmpty(LoopDSerialNumber) ? value : LoopDSerialNumber;
            }
        }

        /// <summary>
        /// Production date of cca_pb_d of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("loopdproductiontime")]
        public String LoopDProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on cca_pb_d of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("loopdhid")]
        public String LoopDHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid cca_pb_e of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("loopeuid")]
        public String LoopEUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version on cca_pb_e of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("loopesoftwareversion")]
        public String LoopESoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build on cca_pb_e of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("loopesoftwarebuildnr")]
        public String LoopESoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version on cca_pb_e of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("loopebootversion")]
        public String LoopEBootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of cca_pb_e of device.
        /// </summary>
        /// <example>100, 120, 200</example>
        [JsonProperty("looperdtype")]
        public String LoopEBoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of cca_pb_e of device.
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("looperevision")]
        public String LoopERevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number cca_pb_e of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("loopeserialno")]
        public String LoopESerialNumber
        {
            get;
            set;
        }

        [JsonProperty("loopeserial")]
        private string LoopESerialNumberAlt
        {
            set
            {
                // "loopeserial" is a fallback for "loopeserialno", with the same first-non-empty
                // rule.
                LoopESerialNumber = string.IsNullOrEmpty(LoopESerialNumber) ? value : LoopESerialNumber;
            }
        }

        /// <summary>
        /// Production date of cca_pb_e of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("loopeproductiontime")]
        public String LoopEProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on cca_pb_e of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("loopehid")]
        public String LoopEHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid on the Motor Control A board of device.
        /// </summary>
        /// <example>0B006611010800244840716E</example>
        [JsonProperty("motorcontrolauid")]
        public String MotorControlAUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version on cca_mc_a of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("motorcontrolasoftwareversion")]
        public String MotorControlASoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build on cca_mc_a of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("motorcontrolasoftwarebuildnr")]
        public String MotorControlASoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version on cca_mc_a of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("motorcontrolabootversion")]
        public String MotorControlABootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of cca_mc_a of device.
        /// </summary>
        /// <example>100, 120, 200</example>
        [JsonProperty("motorcontrolardtype")]
        public String MotorControlABoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of cca_mc_a of device.
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("motorcontrolarevision")]
        public String MotorControlARevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number cca_mc_a of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("motorcontrolaserialno")]
        public String MotorControlASerialNumber
        {
            get;
            set;
        }

        [JsonProperty("motorcontrolaserial")]
        private string MotorControlASerialNumberAlt
        {
            set
            {
                // "motorcontrolaserial" is a fallback for "motorcontrolaserialno", with the same
                // first-non-empty rule.
                MotorControlASerialNumber = string.IsNullOrEmpty(MotorControlASerialNumber) ? value : MotorControlASerialNumber;
            }
        }

        /// <summary>
        /// Production date of cca_mc_a of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("motorcontrolaproductiontime")]
        public String MotorControlAProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on cca_mc_a of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("motorcontrolahid")]
        public String MotorControlAHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid on the Motor Control B board of device.
        /// </summary>
        /// <example>0B006611010800244840716E</example>
        [JsonProperty("motorcontrolbuid")]
        public String MotorControlBUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version on cca_mc_b of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("motorcontrolbsoftwareversion")]
        public String MotorControlBSoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build on cca_mc_b of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("motorcontrolbsoftwarebuildnr")]
        public String MotorControlBSoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version on cca_mc_b of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("motorcontrolbbootversion")]
        public String MotorControlBBootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of cca_mc_b of device.
        /// </summary>
        /// <example>100, 120, 200</example>
        [JsonProperty("motorcontrolbrdtype")]
        public String MotorControlBBoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of cca_mc_b of device.
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("motorcontrolbrevision")]
        public String MotorControlBRevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number cca_mc_b of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("motorcontrolbserialno")]
        public String MotorControlBSerialNumber
        {
            get;
            set;
        }

        [JsonProperty("motorcontrolbserial")]
        private string MotorControlBSerialNumberAlt
        {
            set
            {
                // "motorcontrolbserial" is a fallback for "motorcontrolbserialno", with the same
                // first-non-empty rule.
                MotorControlBSerialNumber = string.IsNullOrEmpty(MotorControlBSerialNumber) ? value : MotorControlBSerialNumber;
            }
        }

        /// <summary>
        /// Production date of cca_mc_b of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("motorcontrolbproductiontime")]
        public String MotorControlBProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on cca_mc_b of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("motorcontrolbhid")]
        public String MotorControlBHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid on the Magnetic A board of device.
        /// </summary>
        /// <example>0B006611010800244840716E</example>
        [JsonProperty("magneticauid")]
        public String MagneticAUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version on cca_mag_a of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("magneticasoftwareversion")]
        public String MagneticASoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build on cca_mag_a of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("magneticasoftwarebuildnr")]
        public String MagneticASoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version on cca_mag_a of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("magneticabootversion")]
        public String MagneticABootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of cca_mag_a of device.
        /// </summary>
        /// <example>100, 120, 200</example>
        [JsonProperty("magneticardtype")]
        public String MagneticABoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of cca_mag_a of device.
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("magneticarevision")]
        public String MagneticARevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number cca_mag_a of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("magneticaserialno")]
        public String MagneticASerialNumber
        {
            get;
            set;
        }

        [JsonProperty("magneticaserial")]
        private string MagneticASerialNumberAlt
        {
            set
            {
                // "magneticaserial" is a fallback for "magneticaserialno", with the same
                // first-non-empty rule.
                MagneticASerialNumber = string.IsNullOrEmpty(MagneticASerialNumber) ? value : MagneticASerialNumber;
            }
        }

        /// <summary>
        /// Production date of cca_mag_a of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("magneticaproductiontime")]
        public String MagneticAProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on cca_mag_a of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("magneticahid")]
        public String MagneticAHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid on the Magnetic B board of device.
        /// </summary>
        /// <example>0B006611010800244840716E</example>
        [JsonProperty("magneticbuid")]
        public String MagneticBUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version of magnetic sensor b board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("magneticbsoftwareversion")]
        public String MagneticBSoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build of magnetic sensor b board of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("magneticbsoftwarebuildnr")]
        public String MagneticBSoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version of magnetic sensor b board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("magneticbbootversion")]
        public String MagneticBBootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of magnetic sensor b board of device.
        /// </summary>
        /// <example>960, 970, 980</example>
        [JsonProperty("magneticbrdtype")]
        public String MagneticBBoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of magnetic sensor b board of device.
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("magneticbrevision")]
        public String MagneticBRevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number magnetic sensor b board of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("magneticbserialno")]
        public String MagneticBSerialNumber
        {
            get;
            set;
        }

        [JsonProperty("magneticbserial")]
        private string MagneticBSerialNumberAlt
        {
            set
            {
                // "magneticbserial" is a fallback for "magneticbserialno", with the same
                // first-non-empty rule.
                MagneticBSerialNumber = string.IsNullOrEmpty(MagneticBSerialNumber) ? value : MagneticBSerialNumber;
            }
        }

        /// <summary>
        /// Production date of magnetic sensor b board of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("magneticbproductiontime")]
        public String MagneticBProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on magnetic sensor b board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("magneticbhid")]
        public String MagneticBHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid magnetic sensor c board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("magneticcuid")]
        public String MagneticCUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version of magnetic sensor c board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("magneticcsoftwareversion")]
        public String MagneticCSoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build of magnetic sensor c board of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("magneticcsoftwarebuildnr")]
        public String MagneticCSoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version of magnetic sensor c board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("magneticcbootversion")]
        public String MagneticCBootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of magnetic sensor c board of device.
        /// </summary>
        /// <example>960, 970, 980</example>
        [JsonProperty("magneticcrdtype")]
        public String MagneticCBoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of magnetic sensor c board of device.
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("magneticcrevision")]
        public String MagneticCRevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number magnetic sensor c board of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("magneticcserialno")]
        public String MagneticCSerialNumber
        {
            get;
            set;
        }

        [JsonProperty("magneticcserial")]
        private string MagneticCSerialNumberAlt
        {
            set
            {
                // "magneticcserial" is a fallback for "magneticcserialno", with the same
                // first-non-empty rule.
                MagneticCSerialNumber = string.IsNullOrEmpty(MagneticCSerialNumber) ? value : MagneticCSerialNumber;
            }
        }

        /// <summary>
        /// Production date of magnetic sensor c board of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("magneticcproductiontime")]
        public String MagneticCProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on magnetic sensor c board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("magneticchid")]
        public String MagneticCHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid magnetic sensor d board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("magneticduid")]
        public String MagneticDUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version of magnetic sensor d board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("magneticdsoftwareversion")]
        public String MagneticDSoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build of magnetic sensor d board of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("magneticdsoftwarebuildnr")]
        public String MagneticDSoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version of magnetic sensor d board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("magneticdbootversion")]
        public String MagneticDBootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of magnetic sensor d board of device.
        /// </summary>
        /// <example>960, 970, 980</example>
        [JsonProperty("magneticdrdtype")]
        public String MagneticDBoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of magnetic sensor d board of device.
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("magneticdrevision")]
        public String MagneticDRevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number magnetic sensor d board of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("magneticdserialno")]
        public String MagneticDSerialNumber
        {
            get;
            set;
        }

        [JsonProperty("magneticdserial")]
        private string MagneticDSerialNumberAlt
        {
            set
            {
                // "magneticdserial" is a fallback for "magneticdserialno", with the same
                // first-non-empty rule.
                MagneticDSerialNumber = string.IsNullOrEmpty(MagneticDSerialNumber) ? value : MagneticDSerialNumber;
            }
        }

        /// <summary>
        /// Production date of magnetic sensor d board of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("magneticdproductiontime")]
        public String MagneticDProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on magnetic sensor d board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("magneticdhid")]
        public String MagneticDHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid magnetic sensor e board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("magneticeuid")]
        public String MagneticEUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version of magnetic sensor e board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("magneticesoftwareversion")]
        public String MagneticESoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build of magnetic sensor e board of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("magneticesoftwarebuildnr")]
        public String MagneticESoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version of magnetic sensor e board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("magneticebootversion")]
        public String MagneticEBootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of magnetic sensor e board of device.
        /// </summary>
        /// <example>960, 970, 980</example>
        [JsonProperty("magneticerdtype")]
        public String MagneticEBoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of magnetic sensor e board of device.
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("magneticerevision")]
        public String MagneticERevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number magnetic sensor e board of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("magneticeserialno")]
        public String MagneticESerialNumber
        {
            get;
            set;
        }

        [JsonProperty("magneticeserial")]
        private string MagneticESerialNumberAlt
        {
            set
            {
                // "magneticeserial" is a fallback for "magneticeserialno", with the same
                // first-non-empty rule.
                MagneticESerialNumber = string.IsNullOrEmpty(MagneticESerialNumber) ? value : MagneticESerialNumber;
            }
        }

        /// <summary>
        /// Production date of magnetic sensor e board of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("magneticeproductiontime")]
        public String MagneticEProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on magnetic sensor e board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("magneticehid")]
        public String MagneticEHId
        {
            get;
            set;
        }

        /// <summary>
        /// Uid magnetic sensor f board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("magneticfuid")]
        public String MagneticFUId
        {
            get;
            set;
        }

        /// <summary>
        /// Software version of magnetic sensor f board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("magneticfsoftwareversion")]
        public String MagneticFSoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Software build of magnetic sensor f board of device.
        /// </summary>
        /// <example>1213566</example>
        [JsonProperty("magneticfsoftwarebuildnr")]
        public String MagneticFSoftwareBuildNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Boot version of magnetic sensor f board of device.
        /// </summary>
        /// <example>1.09, 1.10</example>
        [JsonProperty("magneticfbootversion")]
        public String MagneticFBootVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Type of magnetic sensor f board of device.
        /// </summary>
        /// <example>960, 970, 980</example>
        [JsonProperty("magneticfrdtype")]
        public String MagneticFBoardType
        {
            get;
            set;
        }

        /// <summary>
        /// Revision of magnetic sensor f board of device.
        /// </summary>
        /// <example>0, 1, 2</example>
        [JsonProperty("magneticfrevision")]
        public String MagneticFRevision
        {
            get;
            set;
        }

        /// <summary>
        /// Serial number magnetic sensor f board of device.
        /// </summary>
        /// <example>201010001</example>
        [JsonProperty("magneticfserialno")]
        public String MagneticFSerialNumber
        {
            get;
            set;
        }

        [JsonProperty("magneticfserial")]
        private string MagneticFSerialNumberAlt
        {
            set
            {
                // "magneticfserial" is a fallback for "magneticfserialno", with the same
                // first-non-empty rule.
                MagneticFSerialNumber = string.IsNullOrEmpty(MagneticFSerialNumber) ? value : MagneticFSerialNumber;
            }
        }

        /// <summary>
        /// Production date of magnetic sensor f board of device.
        /// </summary>
        /// <example>"yyyy-MM-dd HH:mm:ss".</example>
        [JsonProperty("magneticfproductiontime")]
        public String MagneticFProductionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Hwid on magnetic sensor f board of device.
        /// </summary>
        /// <example>0200001234</example>
        [JsonProperty("magneticfhid")]
        public String MagneticFHId
        {
            get;
            set;
        }

        /// <summary>
        /// Get a list of boards.
        /// </summary>
        public MowerBoardCollection GetFingerprintBoards()
        {
            // Only the main, MMI, communication and ultrasonic boards go into the fingerprint. The
            // RTK, control board front, cutting disk, loop, motor control and magnetic boards are
            // never included. The list can be empty if none of the four has complete data.
            MowerBoardCollection listOfBoards = new MowerBoardCollection();
            // Boards are added in the fixed order Main, HMI, ComBoard, Ultrasonic, so that is the
            // order of the returned collection.
            TryAddBoard(listOfBoards, MainBoardType, MainBoardSerialNumber, MainBoardProduced, MainBoardUId, "Main");
            // The MMI board is added under the node name "HMI", not "MMI". Anything that matches
            // on node names must use "HMI".
            TryAddBoard(listOfBoards, MMIBoardType, MMIBoardSerialNumber, MMIBoardProduced, MMIBoardUId, "HMI");
            TryAddBoard(listOfBoards, ComBoardType, ComBoardSerialNumber, ComBoardProduced, ComBoardUId, "ComBoard");
            TryAddBoard(listOfBoards, USBoardType, USBoardSerialNumber, USBoardProduced, USBoardUId, "Ultrasonic");
            return listOfBoards;
        }

        /// <summary>
        /// Adds one board to listOfBoards if its data is complete and usable, and otherwise does
        /// nothing. nodeName is passed through unchanged as the board's node name.
        /// </summary>
        private void TryAddBoard(ICollection<MowerBoard> listOfBoards, string boardId, string boardSerialNumber, string boardProduced, string boardUId, string nodeName)
        {
            // A board is added only when its type, serial number and production date are all
            // non-empty. A missing UId alone does not exclude a board. If any one of the three is
            // null or "", the board is skipped silently and the method returns nothing to say so.
            if (string.IsNullOrEmpty(boardId) || string.IsNullOrEmpty(boardSerialNumber) || string.IsNullOrEmpty(boardProduced))
            {
                return;
            }
            // An empty UId is passed on as null, so MowerBoard always gets either a real UId or
            // null, never "".
            var mowerBoard = string.IsNullOrEmpty(boardUId) ?
                new MowerBoard(boardId, boardSerialNumber, boardProduced, nodeName, null) :
                new MowerBoard(boardId, boardSerialNumber, boardProduced, nodeName, boardUId);
            // Even with all three inputs present, the board is left out if it reports
            // DateTime.MinValue as its production date or a board type equal to Version 0.0. So a
            // board with a type of "0" or an unusable date never reaches the fingerprint list.
            if (mowerBoard.ProductionDate.Equals(DateTime.MinValue) || mowerBoard.BoardType.Equals(new Version(0, 0)))
            {
                return;
            }
            // Nothing here checks for duplicates. Each call adds at most one board, and
            // GetFingerprintBoards calls this once per board kind.
            listOfBoards.Add(mowerBoard);
        }
    }
}
