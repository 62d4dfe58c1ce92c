using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace JalveLor.Bundle {

    /// <summary>
    /// Bundle metadata as exchanged with the cloud service; every reference field starts null and
    /// only fields marked Ignore are left out of the JSON when null.
    /// </summary>
    public class Metadata {
        /// <summary>
        /// The ralretraBox version when the bundle was created. 
        /// Applications should use this field to determine if the bundle can be handled with the deployed ralretraBox version.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; } = null;

        [JsonProperty("type")]
        public string Type { get; set; } = null;

        /// <summary>
        /// The product filter is used to identify the product.
        /// </summary>
        [JsonProperty("origin")]
        public string Origin { get; set; } = null;

        [JsonProperty("articleNumber")]
        public string ArticleNumber { get; set; } = null;

        [JsonProperty("uniqueDescriptiveName")]
        public string UniqueDescriptiveName { get; set; } = null;

        /// <summary>
        /// Shows which platform should be able to read this bundle.
        /// </summary>
        [JsonProperty("platforms")]
        public string[] Platforms { get; set; } = null;

        /// <summary>
        /// Read and written through CustomDateTimeJsonConverter; MinValue stays in place when the
        /// JSON has no creation date.
        /// </summary>
        [JsonProperty("creationDate"), JsonConverter(typeof(CustomDateTimeJsonConverter))]
        public DateTime CreationDate { get; set; } = DateTime.MinValue;

        [JsonProperty("originalFilename")]
        public string OriginalFilename { get; set; } = null;

        /// <summary>
        /// Left out of the JSON while null, so bundles without a hash carry no key.
        /// </summary>
        [JsonProperty("gitHash", NullValueHandling = NullValueHandling.Ignore)]
        public string GitHash { get; set; } = null;

        [JsonProperty("supportedDevices")]
        public string[] SupportedDevices { get; set; } = null;


        /// <summary>
        /// Parsed by CustomIntJsonConverter, and omitted from output while null.
        /// </summary>
        [JsonProperty("build", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(CustomIntJsonConverter))]
        public int? Build { get; set; } = null;

        [JsonProperty("softwarePackage")]
        public SoftwarePacket SoftwarePacket { get; set; } = null;

        /// <summary>
        /// Device group, type and variant are nullable so that a bundle without a device model
        /// writes none of the three keys.
        /// </summary>
        [JsonProperty("deviceGroup", NullValueHandling = NullValueHandling.Ignore)]
        public int? DeviceGroup { get; set; } = null;

        [JsonProperty("deviceType", NullValueHandling = NullValueHandling.Ignore)]
        public int? DeviceType { get; set; } = null;

        [JsonProperty("deviceVariant", NullValueHandling = NullValueHandling.Ignore)]
        public int? DeviceVariant { get; set; } = null;

        [JsonProperty("languageGroup", NullValueHandling = NullValueHandling.Ignore)]
        public LanguageGroup LanguageGroup { get; set; } = null;

        /// <summary>
        /// An easy to read version string.
        /// </summary>
        [JsonProperty("userFriendlyName", NullValueHandling = NullValueHandling.Ignore)]
        public string UserFriendlyName { get; set; }

        [JsonProperty("link", NullValueHandling = NullValueHandling.Ignore)]
        public string Link { get; set; } = null;

        /// <summary>
        /// The branch name that the build bundle was built from.
        /// </summary>
        [JsonProperty("branch", NullValueHandling = NullValueHandling.Ignore)]
        public string Branch { get; set; } = null;

        /// <summary>
        /// Unlike the fields around it, this has no initializer, but it still defaults to null.
        /// </summary>
        [JsonProperty("config", NullValueHandling = NullValueHandling.Ignore)]
        public MetadataConfig Config { get; set; }

        [JsonProperty("diagnosticInfo", NullValueHandling = NullValueHandling.Ignore)]
        public DiagnosticInfo DiagnosticInfo { get; set; } = null;

        /// <summary>
        /// The secure configuration model definitions that are used to secure the configurations of the device.
        /// </summary>
        [JsonProperty("secureconfig_definitions", NullValueHandling = NullValueHandling.Ignore)]
        public List<SecureConfigModelDefinition> SecureConfigModelDefinitions { get; set; } = null;

        [JsonProperty("lookupData", NullValueHandling = NullValueHandling.Ignore)]
        public LookupData LookupData { get; set; }
    }

}
