/*
 * Describes an error-code bundle as exchanged in JSON. ErrorCodeBundleModel carries the bundle's
 * blob, id, name and release notes, and nests an ErrorCodeBundleMetaData object with type,
 * version, file name, descriptive name and creation date.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.ErrorCodes
{
    public class ErrorCodeBundleMetaData
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("originalFilename")]
        public string OriginalFilename { get; set; }

        [JsonProperty("uniqueDescriptiveName")]
        public string UniqueDescriptiveName { get; set; }

        /// <summary>
        /// Read-only with a fixed value. It is always serialized as "ErrorCodesAPI", and an origin
        /// in incoming JSON cannot change it because there is no setter.
        /// </summary>
        [JsonProperty("origin")]
        public string Origin
        {
            get
            {
                return "ErrorCodesAPI";
            }
        }

        [JsonProperty("creationDate")]
        public string CreationDate { get; set; }
    }


    public class ErrorCodeBundleModel
    {
        [JsonProperty("blob")]
        public string Blob { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("releasenotes")]
        public string ReleaseNotes { get; set; }

        [JsonProperty("metadata")]
        public ErrorCodeBundleMetaData MetaData { get; set; } 
    }
}
