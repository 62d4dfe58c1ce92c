/*
 * The cutting deck's control board carries the deck's own type and identity on top of the common
 * board values. AddCloudConfig writes the base keys, then these values under the same prefix,
 * leaving out any that are empty.
 */
using System;
using System.Collections.Generic;

namespace JalveLor.Robotics.MowerInterface.Models
{
    /// <summary>
    /// The cutting deck's control board, with the identity of the deck itself.
    /// </summary>
    public class CuttingDeckBoard : BaseBoardInfo
    {
        public string DeviceType { get; set; }

        public string DeviceVariant { get; set; }

        public string DeviceTypeGroup { get; set; }

        public string CuttingDeckSerialNumber { get; set; }

        public string CuttingDeckHusqvarnaId { get; set; }

        /// <summary>
        /// Nullable, so null rather than default(DateTime) marks the deck's time as unread; when
        /// set, it is written in the "u" pattern.
        /// </summary>
        public DateTime? CuttingDeckProductionTime { get; set; }

        /// <summary>
        /// Configuration prepends "cuttingdeck" to this name unless its mode says to leave the
        /// prefix out.
        /// </summary>
        internal override string CloudName => "controlboardfront";

        internal override void AddCloudConfig(IDictionary<string, string> config, string name)
        {
            base.AddCloudConfig(config, name);
            Add(config, name + "devicetype", DeviceType);
            Add(config, name + "devicevariant", DeviceVariant);
            Add(config, name + "devicetypegroup", DeviceTypeGroup);
            Add(config, name + "deckserialnumber", CuttingDeckSerialNumber);
            Add(config, name + "deckhid", CuttingDeckHusqvarnaId);
            Add(config, name + "deckproductiontime", CuttingDeckProductionTime?.ToString("u"));
        }
    }
}
