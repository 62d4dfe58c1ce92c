/*
 * Adds the modem's identities and MAC address to the common board values. AddCloudConfig writes
 * the base keys first and then one key per identity under the same name prefix, and Add leaves out
 * any that are empty.
 */
using System.Collections.Generic;

namespace JalveLor.Robotics.MowerInterface.Models
{
    /// <summary>
    /// The communication board with its modem's identities.
    /// </summary>
    public class ComBoard : BaseBoardInfo
    {
        public string IMEINO { get; set; }

        public string IMSINO { get; set; }

        public string ICCIDNO { get; set; }

        public string SGTINNO { get; set; }

        public string MacAddress { get; set; }

        /// <summary>
        /// Configuration passes this as the prefix, so the IMEI lands under "comboardimei".
        /// </summary>
        internal override string CloudName => "comboard";

        internal override void AddCloudConfig(IDictionary<string, string> config, string name)
        {
            base.AddCloudConfig(config, name);
            Add(config, name + "imei", IMEINO);
            Add(config, name + "imsi", IMSINO);
            Add(config, name + "iccid", ICCIDNO);
            Add(config, name + "sgtin", SGTINNO);
            Add(config, name + "macaddress", MacAddress);
        }
    }
}
