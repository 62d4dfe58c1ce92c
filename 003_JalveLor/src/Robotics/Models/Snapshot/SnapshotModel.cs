/*
 * Defines the snapshot record that is written out as JSON with Newtonsoft, using the JsonProperty
 * names below. Each new instance fills in its identity fields on its own: a fresh GUID as Id, the
 * configured source, and the local time. The device sections, such as settings, timer and
 * operating data, stay null until callers assign them. Attached resources are delegated to a
 * ResourceContainer built from the Id, and the Resources property exposes them so they are
 * serialized together with the snapshot.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using JalveLor.Robotics.Models.Snapshot.DeviceInformation;
using JalveLor.Robotics.Models.Snapshot.DriveSettings;
using JalveLor.Robotics.Models.Snapshot.Settings;
using JalveLor.Robotics.Models.Snapshot.Statistics;
using JalveLor.Robotics.Models.Snapshot.Timer;
using JalveLor.Statistics;

namespace JalveLor.Robotics.Models.Snapshot
{
    public class SnapshotModel : IResourceContainer
    {
        [JsonProperty("id")]
        public string Id { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("source")]
        public string Source { get; set; } = AppConfig.Source;

        [JsonProperty("dateTime")]
        public DateTime Timestamp { get; set; } = DateTime.Now;

        /// <summary>
        /// Created once in the constructor from the Id value at that moment. A later assignment to
        /// Id, for example by a deserializer, does not reach the container.
        /// </summary>
        private readonly ResourceContainer _resources;

        public SnapshotModel(string outputFolder = null)
        {
            // Property initializers run before the constructor body, so Id already holds the new
            // GUID when it is passed here.
            _resources =  new ResourceContainer(Id, "data", outputFolder);
        }

        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("serialnumber")]
        public string Serialnumber { get; set; }

        [JsonProperty("who")]
        public string Who { get; set; }

        [JsonProperty("fingerprint")]
        public Fingerprint Fingerprint { get; set; }

        [JsonProperty("deviceInformation")]
        public DeviceInformation.DeviceInformation DeviceInformation { get; set; }

        [JsonProperty("systemSettings")]
        public Settings.SystemSettings SystemSettings { get; set; }

        [JsonProperty("timer")]
        public Timer.Timer Timer { get; set; }

        [JsonProperty("drivingSettings")]
        public DrivingSettings DrivingSettings { get; set; }

        [JsonProperty("operatingData")]
        public OperatingData OperatingData { get; set; }

        /// <summary>
        /// Read from the container each time it is accessed, so it also includes resources added
        /// after construction.
        /// </summary>
        [JsonProperty("resources")]
        public IReadOnlyDictionary<string, Dictionary<string, string>> Resources => _resources.Resources;

        /// <summary>
        /// Returns the Id, so file names match the GUID that the resource container was built with.
        /// </summary>
        public string GetFilenameWithoutExtension()
        {
            return Id;
        }

        public Resource GetResource(string name, bool deleteOnSuccess = false, string group = null, string extension = "bin")
        {
            return _resources.GetResource(name, deleteOnSuccess, group, extension);
        }

        public void SetResourceUri(string group, string name, Uri uri)
        {
            _resources.SetResourceUri(group, name, uri);
        }

        /// <summary>
        /// Nested objects are serialized with their own JsonProperty names, and null sections
        /// appear in the output as nulls.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
