/*
 * The main board adds its sub software version and build number to the common board values. With
 * the "mainboard" prefix they land under "mainboardsubswversion" and "mainboardsubswbuildnr".
 */
using System.Collections.Generic;

namespace JalveLor.Robotics.MowerInterface.Models
{
    public class MainBoard : BaseBoardInfo
    {
        public string SubSoftwareVersion { get; set; }

        public string SubSoftwareBuildNr { get; set; }

        internal override string CloudName => "mainboard";

        internal override void AddCloudConfig(IDictionary<string, string> config, string name)
        {
            base.AddCloudConfig(config, name);
            Add(config, name + "subswversion", SubSoftwareVersion);
            Add(config, name + "subswbuildnr", SubSoftwareBuildNr);
        }
    }
}
