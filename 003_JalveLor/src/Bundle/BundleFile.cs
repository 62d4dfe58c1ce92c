/*
 * Keeps one bundle entry: its name, flags and text fields, and test method definitions in the
 * order they were added. BundleMetadata and BundleMetadataConfig are read-only value types whose
 * fields are all set once, through their constructors.
 */
using System.Collections.Generic;

namespace JalveLor.Bundle
{
    public class BundleFile
    {
        /// <summary>
        /// Methods stay in insertion order, and nothing checks for duplicates, so adding the same
        /// name twice stores two definitions.
        /// </summary>
        private readonly List<TestMethodDefinition> _methods = new List<TestMethodDefinition>();

        /// <summary>
        /// Exposes the backing list itself, so calling AddMethod while this is being enumerated
        /// makes the List enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerable<TestMethodDefinition> Methods => _methods;
        public string Name { get; set; }
        public bool HasAssertions { get; set; }
        public bool IsMandatory { get; set; }
        public string Description { get; set; }
        public string Cleanup { get; set; }
        internal TestFileType Type { get; set; }

        /// <summary>
        /// This overload wraps the name in a new TestMethodDefinition and passes it to the other
        /// overload.
        /// </summary>
        public void AddMethod(string methodName)
        {
            AddMethod(new TestMethodDefinition(methodName));
        }
        public void AddMethod(TestMethodDefinition method)
        {
            _methods.Add(method);
        }
    }

    /// <summary>
    /// A default(BundleMetadata) has null strings and arrays, zero ints and DateTime.MinValue,
    /// because only the constructor sets values.
    /// </summary>
    public struct BundleMetadata
    {
        public BundleMetadata(string version, string originalFilename, string articleNumber,
            string uniqueDescriptiveName, string type, int deviceType, int deviceVariant, System.DateTime creationDate,
            string origin, string[] platforms, string[] supportedDevices, BundleMetadataConfig config)
        {
            // The arrays are stored by reference, so later changes the caller makes to them show
            // through Platforms and SupportedDevices.
            Platforms = platforms;
            SupportedDevices = supportedDevices;
            Version = version;
            OriginalFilename = originalFilename;
            ArticleNumber = articleNumber;
            UniqueDescriptiveName = uniqueDescriptiveName;
            Type = type;
            CreationDate = creationDate;
            Origin = origin;
            DeviceType = deviceType;
            DeviceVariant = deviceVariant;
            Config = config;
        }

        public int DeviceType { get; }

        public int DeviceVariant { get; }

        public string Version { get; }

        public string OriginalFilename { get; }

        public string ArticleNumber { get; }

        public string UniqueDescriptiveName { get; }

        public string Type { get; }

        public System.DateTime CreationDate { get; }

        public string Origin { get; }

        public string[] Platforms { get; }
        public string[] SupportedDevices { get; }
        public BundleMetadataConfig Config { get; }
    }

    /// <summary>
    /// Holds the group, type and variant numbers, which are fixed at construction.
    /// </summary>
    public struct BundleMetadataConfig
    {
        public BundleMetadataConfig(int group, int type, int variant)
        {
            Group = group;
            Type = type;
            Variant = variant;
        }

        public int Group { get; }
        public int Type { get; }
        public int Variant { get; }
    }
}
