/*
 * Declares two JSON data shapes for the secure-config calls: a fingerprint read result with node
 * ids, a serial number and a timestamp, and a config profile paired with its Base64 signature
 * under fixed JSON names.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.MowerInterface.Models;
using Newtonsoft.Json;
using NLog;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Runtime.Versioning;
using JalveLor.Robotics.Cloud.SecureConfig;
using System.Runtime.CompilerServices;

namespace JalveLor.Robotics.Cloud.SecureConfig
{
    public class ReadMachineFingerprintModel
    {
        public List<string> UniqueNodeIds { get; set; }

        /// <summary>
        /// Declared as int, while ReadMachineFingerprintAsync takes the serial number as uint.
        /// </summary>
        public int SerialNumber { get; set; }

        public DateTime Timestamp { get; set; }
    }
    public class SignedConfigProfileModel
    {
        [JsonProperty("configProfile")]
        public ConfigProfile? ConfigProfile { get; set; }

        [JsonProperty("base64Signature")]
        public string? Base64Signature { get; set; }

    }
}
