using System;
using System.Collections.Generic;

namespace JalveLor.Robotics.MowerInterface.Models
{
    /// <summary>
    /// Identity of one board of a device as read from its node. <see cref="CloudName" /> names the board
    /// in the cloud configuration, where each value is stored under the name plus the value's key.
    /// </summary>
    public abstract class BaseBoardInfo
    {
        /// <summary>
        /// Serial number followed by the production time in the "u" pattern; null unless both are known.
        /// </summary>
        public string Id => string.IsNullOrEmpty(SerialNumber) || ProductionTime == default ? null : $"{SerialNumber}{ProductionTime:u}";

        public string SerialNumber { get; set; }

        public string Type { get; set; }

        public string Revision { get; set; }

        public DateTime ProductionTime { get; set; }

        public string SoftwareVersion { get; set; }

        public string SoftwareBuildNr { get; set; }

        public string BootSoftwareVersion { get; set; }

        public string LandelioId { get; set; }

        internal abstract string CloudName { get; }

        internal virtual void AddCloudConfig(IDictionary<string, string> config, string name)
        {
            Add(config, name + "uid", Id);
            Add(config, name + "serialnumber", SerialNumber);
            Add(config, name + "type", Type);
            Add(config, name + "revision", Revision);
            Add(config, name + "productiontime", ProductionTime == default ? null : ProductionTime.ToString("u"));
            Add(config, name + "swversion", SoftwareVersion);
            Add(config, name + "swbuildnr", SoftwareBuildNr);
            Add(config, name + "bootswversion", BootSoftwareVersion);
            Add(config, name + "landelioid", LandelioId);
        }

        /// <summary>
        /// Values that were not read are left out.
        /// </summary>
        internal static void Add(IDictionary<string, string> config, string key, string value)
        {
            if (!string.IsNullOrEmpty(value)) config[key] = value;
        }
    }
}
