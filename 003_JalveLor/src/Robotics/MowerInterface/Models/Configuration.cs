/*
 * Holds what was read about a device and flattens it into the key/value dictionary the cloud
 * stores. ConvertToCloudConfig first writes the device's own values. Each single board then adds
 * its keys under its CloudName, the cutting deck under a prefix that depends on the mode, and each
 * board of a list under its name plus its position counted from 1. BaseBoardInfo.Add drops null or
 * empty values, so boards that were never set and fields that were never read leave no keys.
 */
using System;
using System.Collections.Generic;

namespace JalveLor.Robotics.MowerInterface.Models
{
    /// <summary>
    /// Hardware configuration of a device: its identity and the boards read from its nodes.
    /// </summary>
    public class Configuration
    {
        public string SerialNumber { get; set; }

        public string ProductHid { get; set; }

        public string DeviceType { get; set; }

        public string DeviceVariant { get; set; }

        public string DeviceTypeGroup { get; set; }

        public DateTime ProductionTime { get; set; }

        public string SwBundleVersion { get; set; }

        public string BatteryHid { get; set; }

        public string BMSHid { get; set; }

        /// <summary>
        /// Only the main board and the lists start non-null; the other single boards stay null
        /// until set.
        /// </summary>
        public MainBoard MainBoard { get; set; } = new MainBoard();

        public ComBoard ComBoard { get; set; }

        public UltrasonicBoard UltrasonicBoard { get; set; }

        public MmiBoard MmiBoard { get; set; }

        public RtkBoard RtkBoard { get; set; }

        public AccessoryHubBoard AccessoryHubBoard { get; set; }

        public RadarBoard RadarBoard { get; set; }

        public VisionBoard VisionBoard { get; set; }

        public CuttingDeckBoard CuttingDeckBoard { get; set; }

        public List<MotorControlBoard> MotorControlBoards { get; set; } = new List<MotorControlBoard>();

        public List<MagneticBoard> MagneticBoards { get; set; } = new List<MagneticBoard>();

        public List<LoopBoard> LoopBoards { get; set; } = new List<LoopBoard>();

        public List<CuttingDiskBoard> CuttingDisks { get; set; } = new List<CuttingDiskBoard>();

        /// <summary>
        /// The flat key/value form the cloud stores, e.g. "serialnumber", "hid", "mainboarduid".
        /// A board of a list is numbered from 1 ("loopboard2uid"); the cutting deck's keys start with
        /// "cuttingdeck" unless the device is the cutting deck itself (IgnoreCuttingDeckPrefix).
        /// </summary>
        internal Dictionary<string, string> ConvertToCloudConfig(CloudConfigConversionMode mode)
        {
            var config = new Dictionary<string, string>();
            BaseBoardInfo.Add(config, "serialnumber", SerialNumber);
            BaseBoardInfo.Add(config, "hid", ProductHid);
            BaseBoardInfo.Add(config, "devicetype", DeviceType);
            BaseBoardInfo.Add(config, "devicevariant", DeviceVariant);
            BaseBoardInfo.Add(config, "devicetypegroup", DeviceTypeGroup);
            // default(DateTime) counts as unread and gives no key; any other time is written in
            // the "u" pattern.
            BaseBoardInfo.Add(config, "productiontime", ProductionTime == default ? null : ProductionTime.ToString("u"));
            BaseBoardInfo.Add(config, "swbundleversion", SwBundleVersion);
            BaseBoardInfo.Add(config, "batteryhid", BatteryHid);
            BaseBoardInfo.Add(config, "bmshid", BMSHid);

            // The null-conditional call skips single boards that were never set, so they add no
            // keys at all.
            foreach (var board in new BaseBoardInfo[] { MainBoard, ComBoard, UltrasonicBoard, MmiBoard, RtkBoard, AccessoryHubBoard, RadarBoard, VisionBoard })
                board?.AddCloudConfig(config, board.CloudName);

            // With the prefix, the deck's identity key reads "cuttingdeckcontrolboardfrontuid";
            // without it, it reads "controlboardfrontuid".
            var deckPrefix = mode == CloudConfigConversionMode.IgnoreCuttingDeckPrefix ? string.Empty : "cuttingdeck";
            CuttingDeckBoard?.AddCloudConfig(config, deckPrefix + CuttingDeckBoard.CloudName);

            var boardLists = new IEnumerable<BaseBoardInfo>[] { MotorControlBoards, MagneticBoards, LoopBoards, CuttingDisks };
            foreach (var boards in boardLists)
            {
                // The counter restarts for each list, so the first motor control board and the
                // first loop board both get 1, as in "motorcontrolboard1uid" and "loopboard1uid".
                var number = 1;
                // A list set to null is treated as empty and adds nothing.
                foreach (var board in boards ?? Array.Empty<BaseBoardInfo>())
                    board.AddCloudConfig(config, board.CloudName + number++);
            }

            return config;
        }
    }
}
