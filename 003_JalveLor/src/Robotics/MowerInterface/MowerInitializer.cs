/*
 * Picks the concrete IMower class for a connected device from its node list, main-board version
 * and device type. The async overload gathers that data. It builds a SendHelper, queries the main
 * board through a temporary MowerG4 and some other boards for their versions, and wraps each link
 * node in a NodeSpec. It then hands everything to the synchronous overload. That overload walks an
 * ordered chain of checks where the first match wins, falling back to a G4 mower or null. Two
 * further methods just wrap a new SendHelper in cutting-deck or drive-unit device info.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalveLor.Linking;
using JalveLor.Robotics.MowerInterface.G3;
using JalveLor.Robotics.MowerInterface.G4;
using JalveLor.AlleZo;

namespace JalveLor.Robotics.MowerInterface
{
    /// <summary>
    /// Provides functions for the initial integration of mowers using RALRETRA.
    /// </summary>
    public static class MowerInitializer
    {
        /// <summary>
        /// Node type for bluetooth board.
        /// </summary>
        private const int BluetoothNodeType = 37;

        /// <summary>
        /// Node type for bluetooth dongle.
        /// </summary>
        private const int BluetoothDongleNodeType = 47;

        /// <summary>
        /// Node type for cutting motor.
        /// </summary>
        private const int CuttingMotorNodeType = 45;

        /// <summary>
        /// Node type for loop sensor.
        /// </summary>
        private const int LoopNodeType = 43;

        /// <summary>
        /// Node type for Reference Station.
        /// </summary>
        private const int ReferenceStationType = 49;

        private static readonly NLog.Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Board version 26.7; a loop node whose BoardType equals this marks a P17 in
        /// MowerIsP17BasedOnBoards. Version equality compares components, so a separately built
        /// 26.7 matches.
        /// </summary>
        private static readonly Version _p17LoopBoardType = new Version(26, 7);

        /// <summary>
        /// Initializes a new mower.
        /// </summary>
        /// <param name="sendHelper">An instance of <see cref="SendHelper"/> to use when sending to the mower.</param>
        /// <param name="deviceTypeAndVariant">The device type and variant of the mower.</param>
        /// <param name="nodeSpecs">The node specifications of the mower.</param>
        /// <param name="isLinkable">A value indicating whether the mower is linkable.</param>
        /// <param name="defaultMower">A value indicating whether the mower should default to <see cref="MowerG4"/> if the
        /// specific mower cannot be determined.</param>
        public static IMower InitializeMower(SendHelper sendHelper, DeviceTypeAndVariant deviceTypeAndVariant,
                               IEnumerable<INodeSpec> nodeSpecs, bool isLinkable,
                               bool defaultMower = false)
        {
            // Reuses the array when the caller already passed one, otherwise materializes once so
            // the several scans below don't re-enumerate the source.
            var specArray = nodeSpecs as INodeSpec[] ?? nodeSpecs.ToArray();
            var g3MainBoard = specArray.FirstOrDefault(node => node.Type == 31);
            bool hasReferenceStation = (specArray.FirstOrDefault(node => node.Type == ReferenceStationType) != null);
            bool hasChargingStationBoard = (specArray.FirstOrDefault(node => node.Type == 33) != null);
            bool hasMainBoard = (specArray.FirstOrDefault(node => node.Type == 40) != null);
            bool hasG3MainBoard = g3MainBoard != null;

            // Must use SpecArray.Length and not DeviceNodes count, 
            // since JIG NodeSpecs are an aggregation of multiple devices nodes.
            if (specArray.Length == 2
                    && specArray.Any(node => node.Type == BluetoothNodeType || node.Type == BluetoothDongleNodeType))
            {
                _log.Info("Device is BLE Dongle.");
                // A dongle yields null rather than a fallback, even when defaultMower is true.
                return null;
            }

            // Non-linkable devices are always G3; the async overload relies on this when it passes
            // an empty spec list, which cannot trip the dongle check above.
            if (!isLinkable)
            {
                return new MowerG3(sendHelper);
            }

            // A type-31 node forces G3 before any G4 logic, so a spec list holding both a 31 and a
            // 40 node still yields MowerG3.
            if (hasG3MainBoard)
            {
                return new MowerG3(sendHelper);
            }

            // Any exception during G4 selection is logged and then handled like an unrecognized
            // device by the defaultMower fallback below.
            try
            {
                var mainBoardSpecInstance = specArray.FirstOrDefault(node => node.Type == 40);

                // Built up front but returned only at the end of the main-board branch, when
                // neither board version nor device type matched.
                var g4Mower = new MowerG4(sendHelper);
                var mainBoardType = mainBoardSpecInstance?.BoardType;
                var deviceType = deviceTypeAndVariant.Type;

                // Station checks apply only without a type-40 node; a list containing both a
                // station and a main board goes on to the mower checks.
                if (hasChargingStationBoard && !hasMainBoard)
                {
                    return new ChargingStation(sendHelper, mainBoardType);
                }

                if (hasReferenceStation && !hasMainBoard)
                {
                    // First cannot fail because hasReferenceStation proved such a node exists, but
                    // a null BoardType here throws and ends in the catch. A Major other than 81 or
                    // 82 falls through and, with no main board, reaches the defaultMower fallback.
                    int boardType = specArray
                        .First(node => node.Type == ReferenceStationType).BoardType.Major;

                    switch (boardType)
                    {
                        case 81: // (int)'Q':
                            return new ReferenceStationCEPOS(sendHelper);

                        case 82: // (int)'R':
                            return new ReferenceStationEPOS(sendHelper);
                    }
                }

                // Checks run in order and the first match wins, each accepting either a main-board
                // version or a device type. For example board 27.6 with device type 39 returns
                // MowerP17 at the deviceType check before the board-based 27.6 logic is reached.
                if (hasMainBoard)
                {
                    // The cutting deck device type can be unreliable....
                    if (mainBoardType.IsEqualTo(27, 1) || mainBoardType.IsEqualTo(27, 11) || deviceType == 20 || deviceType == 21)
                    {
                        return new MowerP25(sendHelper);
                    }
                    if (mainBoardType.IsEqualTo(27, 2) || deviceType == 24)
                    {
                        return new MowerP3(sendHelper);
                    }
                    if (mainBoardType.IsEqualTo(27, 3) || mainBoardType.IsEqualTo(27, 12) || deviceType == 26 || deviceType == 40)
                    {
                        return new MowerP2Z(sendHelper);
                    }
                    if (mainBoardType.IsEqualTo(27, 4) || mainBoardType.IsEqualTo(27, 7) || deviceType == 28)
                    {
                        return new MowerP16(sendHelper);
                    }

                    if (mainBoardType.IsEqualTo(20, 15) || mainBoardType.IsEqualTo(20, 17) || mainBoardType.IsEqualTo(20, 21) ||
                        deviceType == 29 || deviceType == 30 || deviceType == 32 || deviceType == LoopNodeType)
                    {
                        return new MowerP005(sendHelper, mainBoardType);
                    }
                    if (deviceType == 31)
                    {
                        return new MowerP21(sendHelper);
                    }
                    if (deviceType == 39)
                    {
                        return new MowerP17(sendHelper);
                    }
                    if (deviceType == 42)
                    {
                        return new MowerP21NA(sendHelper);
                    }
                    
                    // The device type is not set reliably across all MowerP17/P21/P21NA for 27x6.....
                    if (mainBoardType.IsEqualTo(27, 6))
                    {
                        // P17 is tested before P21NA, so a spec list with a cutting-motor node
                        // returns MowerP17 even if it also has two loop nodes. When neither helper
                        // matches, MowerP21 is the result for 27.6.
                        if (MowerIsP17BasedOnBoards(specArray))
                        {
                            return new MowerP17(sendHelper);
                        }

                        if (MowerIsP21NABasedOnBoards(specArray))
                        {
                            return new MowerP21NA(sendHelper);
                        }

                        return new MowerP21(sendHelper);
                    }

                    if (mainBoardType.IsEqualTo(27, 9) ||
                        deviceType == 34 || deviceType == 35 || deviceType == 36 || deviceType == 37 || deviceType == 38)
                    {
                        // MowerP14 alone is given the device type, so it sees 34 to 38 or, when
                        // matched on board 27.9, whatever value was passed in.
                        return new MowerP14(sendHelper, deviceType);
                    }

                    if (mainBoardType.IsEqualTo(27, 10) || deviceType == 41)
                    {
                        return new MowerP22(sendHelper);
                    }


                    return g4Mower;
                }
            }
            catch (Exception exc)
            {
                _log.Warn(exc, "Could not determine the type of G4 mower.");
            }

            // Reached when no branch returned: a spec list without a main board that matched no
            // station rule, or a caught exception.
            if (defaultMower)
            {
                _log.Info("Could not establish Mower type, defaulting to MowerG4");
                return new MowerG4(sendHelper);
            }

            _log.Error("Could not establish Mower type");

            return null;
        }

        /// <summary>
        /// Linkability is judged solely by a non-null LinkHost.Root; when it is absent no nodes are
        /// read and the synchronous overload returns MowerG3.
        /// </summary>
        public static async Task<IMower> InitializeMower(AlleZo.AlleZo alleZo, 
            Func<string, IMowerNode, int, Task<IResponse>> sendFunc,
            Func<string, string, IMowerNode, bool> commandExistsFunc, 
            Func<string, IMowerNode, List<string>, bool> canExecuteCommandFunc, 
            int responseTimeout,
                               bool defaultMower = false)
        {
            int deviceType = 0;
            Version mainBoardType = null;
            bool isLinkable = (alleZo.LinkHost.Root != null);
            var sendHelper = new SendHelper(sendFunc, commandExistsFunc, canExecuteCommandFunc, responseTimeout, alleZo);

            if (!isLinkable)
            {
                return InitializeMower(sendHelper, (deviceType, 0), Array.Empty<INodeSpec>(), false, defaultMower);
            }

            var nodeSpecs = new List<INodeSpec>();

            // Board id and device type are read only when a type-40 node exists, through a
            // throwaway MowerG4 sharing this SendHelper; otherwise mainBoardType stays null and
            // deviceType 0. A null device type also becomes 0.
            if (alleZo.LinkHost.Nodes.FirstOrDefault(n => n.Type == 40) != null)
            {
                var mower = new MowerG4(sendHelper);
                mainBoardType = await mower.MowerInfo.MainBoardComponentInfo.GetBoardId();
                deviceType = (await mower.MowerInfo.MainBoardComponentInfo.GetDeviceType()) ?? 0;
            }

            // Each link node becomes a spec in node order; this runs after the main-board query
            // because the loop-node case depends on mainBoardType.
            foreach (var node in alleZo.LinkHost.Nodes)
            {
                var spec = new NodeSpec(node);
                nodeSpecs.Add(spec);
                
                switch (spec.Type)
                {
                    case 40:
                        spec.BoardType = mainBoardType;

                        break;

                    case LoopNodeType:
                        // Loop boards are queried only on a 27.6 main board, the one case whose
                        // P17 test reads loop BoardType. The continue moves to the next node, but
                        // the spec was already added, so it stays in the list with a null
                        // BoardType and still counts in the P21NA loop-board tests.
                        if (!mainBoardType.IsEqualTo(27, 6))
                        {
                            continue;
                        }

                        spec.BoardType = await sendHelper.Get<Version>("HwInfo.GetBoardType()", "boardType",
                            new MowerNode(node.Type, node.Name, node.Id));
                        break;

                    case ReferenceStationType:
                        // Reference stations are always queried because the synchronous overload
                        // switches on this BoardType's Major.
                        spec.BoardType = await sendHelper.Get<Version>("HwInfo.GetBoardType()", "boardType",
                            new MowerNode(node.Type, node.Name, node.Id));
                        break;
                }
            }

            // Variant is always 0 here and isLinkable is true, so G3 can only result from a
            // type-31 node.
            return InitializeMower(sendHelper, (deviceType, 0), nodeSpecs, true, defaultMower);
        }

        public static CuttingDeckDeviceInfo InitializeCuttingDeckDeviceInfo(AlleZo.AlleZo alleZo,
            Func<string, IMowerNode, int, Task<IResponse>> sendFunc,
            Func<string, string, IMowerNode, bool> commandExistsFunc,
            Func<string, IMowerNode, List<string>, bool> canExecuteCommandFunc,
            int responseTimeout)
        {
            // Each call builds its own SendHelper from the same inputs InitializeMower takes;
            // nothing is kept between calls.
            var sendHelper = new SendHelper(sendFunc, commandExistsFunc, canExecuteCommandFunc, responseTimeout,
                alleZo);

            return new CuttingDeckDeviceInfo(sendHelper);
        }

        public static DriveUnitDeviceInfo InitializeDriveUnitDeviceInfo(AlleZo.AlleZo alleZo,
            Func<string, IMowerNode, int, Task<IResponse>> sendFunc,
            Func<string, string, IMowerNode, bool> commandExistsFunc,
            Func<string, IMowerNode, List<string>, bool> canExecuteCommandFunc,
            int responseTimeout)
        {
            var sendHelper =
                new SendHelper(sendFunc, commandExistsFunc, canExecuteCommandFunc, responseTimeout, alleZo);

            return new DriveUnitDeviceInfo(sendHelper);
        }

        /// <summary>
        /// Logic to determine if mower is P17 based on boards on mower
        /// </summary>
        /// <param name="nodes">Node specs for the mower</param>
        /// <returns></returns>
        private static bool MowerIsP17BasedOnBoards(INodeSpec[] nodes)
        {
            // Any cutting-motor node is decisive; otherwise a loop node reporting board 26.7
            // identifies P17. Loop specs that were not queried carry a null BoardType and never
            // match.
            if (nodes.Any(node => node.Type == CuttingMotorNodeType))
            {
                return true;
            }

            return nodes.Any(node =>
                node.Type == LoopNodeType &&
                node.BoardType == _p17LoopBoardType
            );
        }

        /// <summary>
        /// Logic to determine if mower is P21NA based on boards on mower
        /// </summary>
        /// <param name="nodes">Node specs for the mower</param>
        /// <returns></returns>
        private static bool MowerIsP21NABasedOnBoards(INodeSpec[] nodes)
        {
            // Exactly two loop nodes means P21NA regardless of names. With any other count,
            // including zero, a node named Magnetic3DSensor_F or Magnetic3DSensor_R is required;
            // for example three loop nodes with other names give false.
            var loopBoards = nodes.Where(x => x.Type == LoopNodeType).ToList();

            if (loopBoards.Count() != 2)
            {
                return loopBoards
                    .Any(x => x.Name == "Magnetic3DSensor_F" ||
                              x.Name == "Magnetic3DSensor_R");
            }

            return true;
        }
    }
}
