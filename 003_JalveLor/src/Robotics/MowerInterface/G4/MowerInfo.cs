/*
 * Reads identity, configuration, settings, statistics and schedule data from a fourth-generation
 * mower by sending text commands through a shared SendHelper, and assembles the answers into
 * configuration and snapshot models. The constructor stores the board nodes, then wraps each
 * present node in a component object; GetNodeInfo later walks those node and component pairs in
 * the order they were registered. GetConfiguration queries every known board. GetSnapshot runs
 * only the sections its flags request, then always runs GetConfiguration again to build the
 * fingerprint. Each value read from the mower overwrites a model default only when its query
 * returns a usable value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.G4.Components;
using JalveLor.Robotics.MowerInterface.Models;
using JalveLor.Robotics.MowerInterface.Extensions;
using JalveLor.Robotics.MowerInterface.Snapshot;
using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Robotics.Models.Snapshot.Comboard;
using JalveLor.Robotics.Models.Snapshot.DeviceInformation;
using JalveLor.Robotics.Models.Snapshot.DriveSettings;
using JalveLor.Robotics.Models.Snapshot.GPS;
using JalveLor.Robotics.Models.Snapshot.Settings;
using JalveLor.Robotics.Models.Snapshot.Statistics;
using JalveLor.Robotics.Models.Snapshot.Timer;
using JalveLor.Robotics.Enumerations;
using JalveLor.Robotics.Models.Snapshot.Ultrasonic;
using CuttingDeckBoard = JalveLor.Robotics.MowerInterface.Models.CuttingDeckBoard;
using GeofenceSensitivity = JalveLor.Robotics.Models.Snapshot.GPS.GeofenceSensitivity;
using Timer = JalveLor.Robotics.Models.Snapshot.Timer.Timer;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// Mower-level view of the device. The node fields are fixed at construction, while the
    /// component objects are built once in PopulateComponentInfo and reused by GetNodeInfo and
    /// GetDeviceInformation.
    /// </summary>
    public class MowerInfo : DeviceInfoG4, IMowerInfo
    {
        /// <summary>
        /// Command templates sent as text; those with {0} are filled through string.Format with the
        /// argument of the matching setter or getter.
        /// </summary>
        private const string BundleVersionMessage = "System.GetSwPackageVersionString()";
        private const string SetSerialNumberMessage = "System.SetSerialNumber(serialNumber:{0})";
        private const string AutoTimerEnabledMessage = "Autotimer.GetEnabled()";
        private const string NumberOfTasksMessage = "Calendar.GetNumberOfTasks()";
        private const string GetTaskByIndexMessage = "Calendar.GetTask(index:{0})";
        private const string SetLandelioIdMessage = "System.SetLandelioId(landelioId:{0})";
        private const string SetWheelMotorTypeMessage = "WheelController.SetMotorType(motorType:{0})";
        private const string GetUserMowerNameMessage = "System.GetUserMowerName()";
        private const string GetUserMowerNameAsciiMessage = "System.GetUserMowerNameAsAsciiString()";
        /// <summary>
        /// Keys used to pick a named field out of a command's response.
        /// </summary>
        private const string BundleVersionValue = "swPackageVersion";
        private const string SerialNumberMessage = "System.GetSerialNumber()";
        private const string SerialNumberValue = "serialNumber";
        private const string AutoTimerEnabledValue = "enabled";
        private const string NumberOfTasksValue = "numberOfTasks";
        private const string TaskStartValue = "start";
        private const string TaskDurationValue = "duration";
        private const string TaskUseOnMondayValue = "useOnMonday";
        private const string TaskUseOnTuesdayValue = "useOnTuesday";
        private const string TaskUseOnWednesdayValue = "useOnWednesday";
        private const string TaskUseOnThursdayValue = "useOnThursday";
        private const string TaskUseOnFridayValue = "useOnFriday";
        private const string TaskUseOnSaturdayValue = "useOnSaturday";
        private const string TaskUseOnSundayValue = "useOnSunday";
        /// <summary>
        /// Multi-instance boards. The constructor always sets these lists, so loops over them never
        /// see null and simply do nothing when the caller passed no nodes.
        /// </summary>
        private readonly List<MowerNode> _motorControlNodes;
        private readonly List<MowerNode> _magneticSensorNodes;
        private readonly List<MowerNode> _loopSensorNodes;
        private readonly List<MowerNode> _cuttingDiskNodes;
        /// <summary>
        /// Single boards. Any of them except the main node may be null when that board is absent,
        /// and the methods check for null before using them.
        /// </summary>
        private readonly MowerNode _mainNode;
        private readonly MowerNode _bmsNode;
        private readonly MowerNode _comboardNode;
        private readonly MowerNode _ultrasonicNode;
        private readonly MowerNode _cuttingDeckNode;
        private readonly MowerNode _hmiNode;
        private readonly MowerNode _rtkMowerNode;
        private readonly MowerNode _accessoryHubNode;
        private readonly MowerNode _radarNode;
        private readonly MowerNode _visionNode;
        
        /// <summary>
        /// Component wrappers, one per present node. A field stays null when its node was not
        /// supplied.
        /// </summary>
        private IComponentInfo _comBoardComponentInfo;
        private JalveLor.Robotics.MowerInterface.G4.Components.CuttingDeckComponent _cuttingDeckComponentInfo;
        private IComponentInfo _accessoryHubComponentInfo;
        private IComponentInfo _rtkComponentInfo;
        private IComponentInfo _radarComponentInfo;
        private IComponentInfo _ultrasonicComponentInfo;
        private IComponentInfo _bluetoothComponentInfo;
        private IComponentInfo _bmsComponentInfo;
        private IComponentInfo _visionComponentInfo;
        /// <summary>
        /// Ordered pairs of component and node that GetNodeInfo iterates. Entries are added only in
        /// PopulateComponentInfo, so its order is the order of the result.
        /// </summary>
        private readonly List<(IComponentInfo, MowerNode)> _nodeComponentTuple = new List<(IComponentInfo, MowerNode)>();

        /// <summary>
        /// The main installer node and the bluetooth node are passed on to the components but not
        /// stored as fields, so GetAllNodes and GetConfiguration do not include them.
        /// </summary>
        public MowerInfo(
            SendHelper sendHelper,
            MowerNode mainNode,
            MowerNode mainInstallerNode,
            MowerNode bmsNode,
            MowerNode comboardNode,
            IEnumerable<MowerNode> motorControlNodes,
            IEnumerable<MowerNode> magneticSensorNodes,
            IEnumerable<MowerNode> loopSensorNodes,
            IEnumerable<MowerNode> cuttingDiskNodes,
            MowerNode hmiNode, 
            MowerNode ultrasonicNode,
            MowerNode bluetoothNode,
            MowerNode cuttingDeckNode,
            MowerNode rtkMowerNode,
            MowerNode accessoryHubNode,
            MowerNode radarNode,
            MowerNode visionNode,
            bool cacheEnabled,
            TimeSpan expiresAfter) : base(sendHelper)
        {
            // ToList takes a copy of each sequence, so later changes to the caller's collection do
            // not affect this instance. A null sequence becomes an empty list.
            _motorControlNodes = motorControlNodes?.ToList() ?? new List<MowerNode>();
            _magneticSensorNodes = magneticSensorNodes?.ToList() ?? new List<MowerNode>();
            _loopSensorNodes = loopSensorNodes?.ToList() ?? new List<MowerNode>();
            _cuttingDiskNodes = cuttingDiskNodes?.ToList() ?? new List<MowerNode>();
            _mainNode = mainNode;
            _comboardNode = comboardNode;
            _bmsNode = bmsNode;
            _ultrasonicNode = ultrasonicNode;
            _cuttingDeckNode = cuttingDeckNode;
            _hmiNode = hmiNode;
            _rtkMowerNode = rtkMowerNode;
            _accessoryHubNode = accessoryHubNode;
            _radarNode = radarNode;
            _visionNode = visionNode;
            // Must stay after the list assignments above, because PopulateComponentInfo iterates
            // _motorControlNodes and the other lists to build their components.
            PopulateComponentInfo(sendHelper, mainNode, mainInstallerNode, bmsNode, comboardNode, ultrasonicNode, bluetoothNode, cuttingDeckNode, accessoryHubNode, rtkMowerNode, radarNode, visionNode, cacheEnabled, expiresAfter);
        }

        /// <summary>
        /// Set in PopulateComponentInfo. GetDeviceInformation calls it without a null check, so
        /// reassigning it to null breaks that method.
        /// </summary>
        public IMainBoardComponent MainBoardComponentInfo { get; set; }

        /// <summary>
        /// Returns a new list on every call, with the single boards first in a fixed order and then
        /// the list nodes, so callers may modify it freely.
        /// </summary>
        public List<MowerNode> GetAllNodes()
        {
            var allNodes = new List<MowerNode> { _mainNode, _comboardNode, _bmsNode, _ultrasonicNode, _cuttingDeckNode, _hmiNode, _rtkMowerNode, _accessoryHubNode, _radarNode, _visionNode };
            allNodes.AddRange(_motorControlNodes);
            allNodes.AddRange(_magneticSensorNodes);
            allNodes.AddRange(_loopSensorNodes);
            allNodes.AddRange(_cuttingDiskNodes);
            // Absent single boards are stored as null, so they are removed here; a mower with only
            // a main node yields a one-element list.
            allNodes.RemoveAll(n => n == null);
            return allNodes;
        }

        /// <summary>
        /// The cached argument is accepted for the interface but does not change the query; each
        /// call sends the command to the main node with a 1500 timeout.
        /// </summary>
        public async Task<string> GetBundleVersion(string defaultValue = "", bool cached = true)
        {
            var response = await SendHelper.ExecFunction(BundleVersionMessage, _mainNode, 1500);
            // A failed response yields the caller's default, which is an empty string unless one
            // is given.
            return response.Failed
                       ? defaultValue
                       : response[BundleVersionValue].Value;
        }
        /// <summary>
        /// Builds one NodeInfo per registered component by awaiting its board id, boot type,
        /// production date, serial number and software version one after another, so the total time
        /// grows with the number of boards.
        /// </summary>
        public async Task<List<NodeInfo>> GetNodeInfo()
        {
            List<NodeInfo> nodeInfos = new List<NodeInfo>();
            // Uses the registration order from PopulateComponentInfo: main board, comboard,
            // ultrasonic, bluetooth, BMS, cutting deck, accessory hub, RTK, radar, vision, then
            // the list nodes.
            foreach ((IComponentInfo, MowerNode) componentTuple in _nodeComponentTuple)
            {
                NodeInfo nodeInfo = new NodeInfo
                {
                    BoardType = (await componentTuple.Item1.GetBoardId())?.ToString(),
                    BootSwType = await componentTuple.Item1.GetBootSoftwareType(),
                    ProductionDate = await componentTuple.Item1.GetProductionDate(),
                    SerialNumber = await componentTuple.Item1.GetSerialNumber(),
                    SwVersion = await componentTuple.Item1.GetSoftwareVersion(),
                    NodeType = componentTuple.Item2.Type,
                    NodeName = componentTuple.Item2.Name,
                };

                // A component that reports no software version is left out of the result, so the
                // returned list can be shorter than the number of registered components.
                if (nodeInfo.SwVersion is not null)
                {
                    nodeInfos.Add(nodeInfo);
                }
            }

            return nodeInfos;
        }

        /// <summary>
        /// Builds its map purely from the given configuration without contacting the mower; a
        /// missing board gives a null value for its key through the null-conditional operator.
        /// </summary>
        [Obsolete("This method is deprecated, functionality exists in implementations of IDeviceQuery instead")]
        public override Dictionary<string, string> GetDeviceIdentification(Configuration config)
        {
            return new Dictionary<string, string>
            {
                { "serialnumber", config.SerialNumber }, 
                { "mainboarduid", config.MainBoard?.Id }, 
                { "comboarduid", config.ComBoard?.Id }, 
                { "ultrasonicboarduid", config.UltrasonicBoard?.Id }
            };
        }

        /// <summary>
        /// Sends the stop-button query without naming a node. The flag is copied only when a value
        /// comes back, otherwise StopButtonActive keeps the MowerState default.
        /// </summary>
        public virtual async Task<MowerState> GetMowerState()
        {
            var mowerState = new MowerState();
            var stopButtonState = await SendHelper.GetNullableBoolean("StopButton.IsActivated()", "isActivated");
            if (stopButtonState.HasValue)
            {
                mowerState.StopButtonActive = stopButtonState.Value;
            }

            return mowerState;
        }

        /// <summary>
        /// Each flag adds one section; sections whose flag is false keep the empty objects set
        /// below, except Timer, which is left unset.
        /// </summary>
        public override async Task<SnapshotModel> GetSnapshot(bool deviceInfo, bool systemSettings, bool timer, bool driveSettings, bool operatingData)
        {
            // Sections are pre-filled with empty objects so consumers get non-null sections even
            // for flags that are off.
            SnapshotModel snapshot = new SnapshotModel(null)
            {
                Version = 6,
                Fingerprint = new Fingerprint(),
                DeviceInformation = new DeviceInformation(),
                DrivingSettings = new DrivingSettings(),
                SystemSettings = new SystemSettings(),
                OperatingData = new OperatingData()
            };
            if (deviceInfo)
            {
                snapshot.DeviceInformation = await GetDeviceInformation();
            }

            if (operatingData)
            {
                snapshot.OperatingData = await GetOperatingData();
            }

            if (systemSettings)
            {
                snapshot.SystemSettings = await GetSystemSettings();
            }

            if (driveSettings)
            {
                snapshot.DrivingSettings = await GetDriveSettings();
            }

            if (timer)
            {
                snapshot.Timer = await GetTimerSettings();
            }

            // Runs on every call whatever the flags, and it calls GetConfiguration, which queries
            // every board again.
            snapshot.Fingerprint = await GetFingerprint();
            // The snapshot's top-level serial number always equals the one in the fingerprint,
            // which comes from the configuration read.
            snapshot.Serialnumber = snapshot.Fingerprint.Serialnumber;
            return snapshot;
        }

        /// <summary>
        /// Returns false without sending anything when the value is below 100000000, so only
        /// numbers with at least nine digits reach the mower; for example 12345678 is refused and
        /// 123456789 is sent.
        /// </summary>
        public async Task<bool> SetSerialNumber(uint serialNumber)
        {
            if (serialNumber < 100000000u)
            {
                return false;
            }
            var response = await SendHelper.ExecFunction(string.Format(SetSerialNumberMessage, serialNumber), _mainNode, 3000);

            return !response.Failed;
        }

        /// <summary>
        /// Sends 0 directly and bypasses the nine-digit check in SetSerialNumber.
        /// </summary>
        public async Task<bool> ResetSerialNumber()
        {
            var response = await SendHelper.ExecFunction(string.Format(SetSerialNumberMessage, 0), _mainNode, 3000);
            return !response.Failed;
        }

        /// <summary>
        /// The id is put into the command text unchanged, and success is reported only from the
        /// response's Failed flag.
        /// </summary>
        public async Task<bool> SetLandelioId(string landelioId)
        {
            var response = await SendHelper.ExecFunction(string.Format(SetLandelioIdMessage, landelioId), _mainNode, 3000);
            return !response.Failed;
        }

        /// <summary>
        /// Unlike the other setters, this one passes no timeout and so uses SendHelper's default.
        /// </summary>
        public async Task<bool> SetWheelMotorType(int motorType)
        {
            var response = await SendHelper.ExecFunction(
                string.Format(SetWheelMotorTypeMessage, motorType),
                _mainNode);
            return !response.Failed;
        }

        /// <summary>
        /// Fills a fresh Configuration from the mower, one board at a time. The comboard and
        /// ultrasonic sections depend on both their flag and their node, while the other optional
        /// boards depend only on whether their node was supplied.
        /// </summary>
        public override async Task<Configuration> GetConfiguration(bool hasComboard = true, bool hasHmi = true, bool hasUltrasonic = true)
        {
            var configuration = new Configuration();
            var configProvider = GetConfigProvider();

            // The main board is always populated, so configuration.MainBoard must already be
            // non-null in a new Configuration.
            await configProvider.PopulateBaseConfigForBoard(_mainNode, configuration.MainBoard);
            configuration.ProductHid = await SendHelper.GetString(ProductHidMessage, LandelioIdValue);

            // With hasComboard false or no comboard node, ComBoard keeps its default, and the
            // modem queries at the end are skipped.
            if (hasComboard && _comboardNode != null)
            {
                configuration.ComBoard = new Models.ComBoard();
                await configProvider.PopulateBaseConfigForBoard(_comboardNode, configuration.ComBoard);
            }

            if (hasUltrasonic && _ultrasonicNode != null)
            {
                configuration.UltrasonicBoard = new UltrasonicBoard();
                await configProvider.PopulateBaseConfigForBoard(_ultrasonicNode, configuration.UltrasonicBoard);
            }

            if (_rtkMowerNode != null)
            {
                configuration.RtkBoard = new RtkBoard();
                await configProvider.PopulateBaseConfigForBoard(_rtkMowerNode, configuration.RtkBoard);
            }

            // MmiBoard is set to null explicitly when there is no HMI node, so its section and the
            // fingerprint's MmiBoardUId end up null.
            if (_hmiNode != null)
            {
                configuration.MmiBoard = new MmiBoard();
                await configProvider.PopulateBaseConfigForBoard(_hmiNode, configuration.MmiBoard);
            }
            else
            {
                configuration.MmiBoard = null;
            }

            if (_accessoryHubNode != null)
            {
                configuration.AccessoryHubBoard = new AccessoryHubBoard();
                await configProvider.PopulateBaseConfigForBoard(_accessoryHubNode, configuration.AccessoryHubBoard);
            }

            if (_radarNode != null)
            {
                configuration.RadarBoard = new RadarBoard();
                await configProvider.PopulateBaseConfigForBoard(_radarNode, configuration.RadarBoard);
            }

            if (_visionNode != null)
            {
                configuration.VisionBoard = new VisionBoard();
                await configProvider.PopulateBaseConfigForBoard(_visionNode, configuration.VisionBoard);
            }

            // Beyond the base data, the cutting deck's own model, group, serial number, id and
            // production time are read from the deck node itself.
            if (_cuttingDeckNode != null)
            {
                configuration.CuttingDeckBoard = new CuttingDeckBoard();
                await configProvider.PopulateBaseConfigForBoard(_cuttingDeckNode, configuration.CuttingDeckBoard);
                configuration.CuttingDeckBoard.DeviceType = await SendHelper.GetString("CuttingDeckInfo.GetModel()", "deviceType", _cuttingDeckNode, null, true);
                configuration.CuttingDeckBoard.DeviceVariant = await SendHelper.GetString("CuttingDeckInfo.GetModel()", "deviceVariant", _cuttingDeckNode, null, true);
                configuration.CuttingDeckBoard.DeviceTypeGroup = await SendHelper.GetString("CuttingDeckInfo.GetDeviceGroup()", "group", _cuttingDeckNode, null, true);
                configuration.CuttingDeckBoard.CuttingDeckSerialNumber = await SendHelper.GetString("CuttingDeckInfo.GetSerialNumber()", SerialNumberValue, node: _cuttingDeckNode);
                configuration.CuttingDeckBoard.CuttingDeckHusqvarnaId = await SendHelper.GetString("CuttingDeckInfo.GetLandelioId()", LandelioIdValue, node: _cuttingDeckNode);
                configuration.CuttingDeckBoard.CuttingDeckProductionTime = await SendHelper.GetNullableDateTime("CuttingDeckInfo.GetProductionTime()", "time", _cuttingDeckNode, true);
            }

            // One board object per node, appended in the node list's order.
            foreach (var node in _motorControlNodes)
            {
                var board = new MotorControlBoard();
                await configProvider.PopulateBaseConfigForBoard(node, board);
                configuration.MotorControlBoards.Add(board);
            }

            foreach (var node in _magneticSensorNodes)
            {
                var board = new MagneticBoard();
                await configProvider.PopulateBaseConfigForBoard(node, board);
                configuration.MagneticBoards.Add(board);
            }

            foreach (var node in _loopSensorNodes)
            {
                var board = new LoopBoard();
                await configProvider.PopulateBaseConfigForBoard(node, board);
                configuration.LoopBoards.Add(board);
            }

            foreach (var node in _cuttingDiskNodes)
            {
                var board = new CuttingDiskBoard();
                await configProvider.PopulateBaseConfigForBoard(node, board);
                configuration.CuttingDisks.Add(board);
            }

            // The remaining queries go to the main node or the BMS node, and each missing field
            // leaves its configuration property null.
            var swInfoSub = await SendHelper.GetAll("SwInfo.GetSwVersionStringSub()", _mainNode);
            configuration.MainBoard.SubSoftwareBuildNr = GetValueOrNull(swInfoSub, "swVersionString");
            configuration.MainBoard.SubSoftwareVersion = GetValueOrNull(swInfoSub, "swVersionString");
            var productInfo = await SendHelper.GetAll($"System.GetModel()", _mainNode);
            configuration.DeviceType = GetValueOrNull(productInfo, "deviceType", false);
            configuration.DeviceVariant = GetValueOrNull(productInfo, "deviceVariant", false);
            productInfo = await SendHelper.GetAll(SerialNumberMessage, _mainNode);
            configuration.SerialNumber = GetValueOrNull(productInfo, SerialNumberValue);
            productInfo = await SendHelper.GetAll($"System.GetProductionTime()", _mainNode);
            // The production time is read as a Unix-time value and converted through
            // GetDateFromUnixOrDefault.
            configuration.ProductionTime = GetDateFromUnixOrDefault(productInfo, "productionTime");
            productInfo = await SendHelper.GetAll(BatteryHid, _bmsNode);
            configuration.BatteryHid = GetValueOrNull(productInfo, LandelioIdValue);
            productInfo = await SendHelper.GetAll(BMSHid, _bmsNode);
            configuration.BMSHid = GetValueOrNull(productInfo, LandelioIdValue);
            productInfo = await SendHelper.GetAll($"System.GetDeviceGroup()", _mainNode);
            configuration.DeviceTypeGroup = GetValueOrNull(productInfo, "group", false);

            var bundleVersionResponse = await SendHelper.GetAll(BundleVersionMessage, _mainNode);
            configuration.SwBundleVersion = GetValueOrNull(bundleVersionResponse, BundleVersionValue);

            // Modem identity is read only from a comboard that was populated above.
            if (!hasComboard || configuration.ComBoard == null)
                return configuration;

            // Each modem query reassigns productInfo, so every field below reads the response of
            // the query just before it.
            productInfo = await SendHelper.GetAll($"Modem.GetImei()", _comboardNode);
            configuration.ComBoard.IMEINO = GetValueOrNull(productInfo, "imei");

            productInfo = await SendHelper.GetAll($"Modem.GetImsi()", _comboardNode);
            configuration.ComBoard.IMSINO = GetValueOrNull(productInfo, "imsi");

            configuration.ComBoard.MacAddress = GetValueOrNull(productInfo, "imsi");

            productInfo = await SendHelper.GetAll($"Modem.GetIccid()", _comboardNode);
            configuration.ComBoard.ICCIDNO = GetValueOrNull(productInfo, "iccid");

            configuration.ComBoard.SGTINNO = GetValueOrNull(productInfo, "iccid");

            return configuration;
        }

        /// <summary>
        /// Maps the reply as follows: no value gives null, an empty string gives 0, and a string
        /// that parses as uint gives that number, for example "123456789" gives 123456789. Anything
        /// unparseable, such as "abc" or a negative number, gives null. The cached argument does
        /// not alter the query.
        /// </summary>
        public async Task<uint?> GetSerialNumber(bool cached = true)
        {
            var value = await SendHelper.Get<string>(SerialNumberMessage, SerialNumberValue, _mainNode);
            if (value == null)
            {
                return null;
            }

            if (value == string.Empty)
            {
                return 0;
            }

            if (uint.TryParse(value, out var result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Uses the primary name command when SendHelper reports it can be executed, and otherwise
        /// falls back to the ASCII-string variant; both read the "name" field.
        /// </summary>
        public async Task<string> GetUserMowerName()
        {
            return SendHelper.CanExecuteCommand(GetUserMowerNameMessage) ? await SendHelper.Get<string>(GetUserMowerNameMessage, "name") : await SendHelper.Get<string>(GetUserMowerNameAsciiMessage, "name");
        }

        /// <summary>
        /// Parses the raw coordinate text and scales it by 1e7 before handing it to CoordinateDMS;
        /// for example "577123456" becomes 57.7123456. Empty or unparseable text gives null.
        /// </summary>
        internal static CoordinateDMS GetCoordinate(string tenthMicroDegreesDecimalCoordinate)
        {
            if (string.IsNullOrEmpty(tenthMicroDegreesDecimalCoordinate) || !double.TryParse(tenthMicroDegreesDecimalCoordinate, out var result))
            {
                return null;
            }
            return new CoordinateDMS(result / 1e7);
        }
        
        /// <summary>
        /// Builds one component per present single node and one per list entry, and records each
        /// pairing in _nodeComponentTuple in a fixed order. Most components receive the cache
        /// settings; the accessory hub and magnetic components are built with only the node and the
        /// SendHelper.
        /// </summary>
        private void PopulateComponentInfo(
            SendHelper sendHelper,
            MowerNode mainNode,
            MowerNode mainInstallerNode,
            MowerNode bmsNode,
            MowerNode comboardNode,
            MowerNode ultrasonicNode,
            MowerNode bluetoothNode,
            MowerNode cuttingDeckNode,
            MowerNode accessoryNode,
            MowerNode rtkNode,
            MowerNode radarNode,
            MowerNode visionNode,
            bool cacheEnabled,
            TimeSpan expiresAfter)
        {
            // The main board component is created and registered without a null check, so it is
            // the first entry in every case.
            MainBoardComponentInfo = new MainBoardComponent(mainNode, mainInstallerNode, sendHelper, cacheEnabled, expiresAfter);
            _nodeComponentTuple.Add((MainBoardComponentInfo, mainNode));
            if (comboardNode is not null)
            {
                _comBoardComponentInfo = new ComInfoComponent(comboardNode, sendHelper, cacheEnabled, expiresAfter);
                _nodeComponentTuple.Add((_comBoardComponentInfo, comboardNode));
            }

            if (ultrasonicNode is not null)
            {
                _ultrasonicComponentInfo = new UltrasonicComponent(ultrasonicNode, sendHelper, cacheEnabled, expiresAfter);
                _nodeComponentTuple.Add((_ultrasonicComponentInfo, ultrasonicNode));
            }

            if (bluetoothNode is not null)
            {
                _bluetoothComponentInfo = new BluetoothComponent(bluetoothNode, sendHelper, cacheEnabled, expiresAfter);
                _nodeComponentTuple.Add((_bluetoothComponentInfo, bluetoothNode));
            }

            if (bmsNode is not null)
            {
                _bmsComponentInfo = new BmsComponent(bmsNode, sendHelper, cacheEnabled, expiresAfter);
                _nodeComponentTuple.Add((_bmsComponentInfo, bmsNode));
            }

            if (cuttingDeckNode is not null)
            {
                _cuttingDeckComponentInfo = new CuttingDeckComponent(cuttingDeckNode, sendHelper, cacheEnabled, expiresAfter);
                _nodeComponentTuple.Add((_cuttingDeckComponentInfo, cuttingDeckNode));
            }

            if (accessoryNode is not null)
            {
                _accessoryHubComponentInfo = new AccessoryHubComponent(accessoryNode, sendHelper);
                _nodeComponentTuple.Add((_accessoryHubComponentInfo, accessoryNode));
            }

            if (rtkNode is not null)
            {
                _rtkComponentInfo = new RtkComponent(rtkNode, sendHelper, cacheEnabled, expiresAfter);
                _nodeComponentTuple.Add((_rtkComponentInfo, rtkNode));
            }

            if (radarNode is not null)
            {
                _radarComponentInfo = new RadarComponent(radarNode, sendHelper, cacheEnabled, expiresAfter);
                _nodeComponentTuple.Add((_radarComponentInfo, radarNode));
            }

            if (visionNode is not null)
            {
                _visionComponentInfo = new VisionComponent(visionNode, sendHelper, cacheEnabled, expiresAfter);
                _nodeComponentTuple.Add((_visionComponentInfo, visionNode));
            }


            // Reads the list fields rather than parameters, which is why the constructor assigns
            // them before calling this method.
            foreach (var node in _motorControlNodes)
            {
                var board = new MotorControlComponent(node, sendHelper, cacheEnabled, expiresAfter);
                _nodeComponentTuple.Add((board, node));
            }

            foreach (var node in _magneticSensorNodes)
            {
                var board = new MagneticComponent(node, sendHelper);
                _nodeComponentTuple.Add((board, node));
            }

            foreach (var node in _loopSensorNodes)
            {
                var board = new MagneticComponent(node, sendHelper);
                _nodeComponentTuple.Add((board, node));
            }

            foreach (var node in _cuttingDiskNodes)
            {
                var board = new CuttingDiskComponent(node, sendHelper, cacheEnabled, expiresAfter);
                _nodeComponentTuple.Add((board, node));
            }
        }

        /// <summary>
        /// Reuses the full configuration read. Optional boards come through as null ids, while
        /// MainBoard is dereferenced directly.
        /// </summary>
        private async Task<Fingerprint> GetFingerprint()
        {
            var config = await GetConfiguration();

            return new Fingerprint
            {
                Serialnumber = config.SerialNumber,
                ComboardUId = config.ComBoard?.Id,
                MainBoardUId = config.MainBoard.Id,
                MmiBoardUId = config.MmiBoard?.Id,
                UltrasonicBoardUId = config.UltrasonicBoard?.Id
            };
        }

        /// <summary>
        /// Pre-creates every sub-object so that values which fail to read leave defaults rather
        /// than nulls in the result.
        /// </summary>
        private async Task<DrivingSettings> GetDriveSettings()
        {
            var driveSettings = new DrivingSettings
            {
                AdvancedDriveSettings = new AdvancedDriveSettings(),
                SlopeSettings = new SlopeSettings(),
                ExitAngles = new ExitAngles(),
                GpsSettings = new GpsSettings(),
                UltrasonicSettings = new UltrasonicSettings(),
                FollowWireIn = new List<FollowWireIn>(),
                FollowWireOut = new List<FollowWireOut>(),
                ChargingStationSettings = new ChargingStationSettings(),
                CorridorSettings = new CorridorSettings()
            };

            driveSettings.FollowWireIn = await GetFollowWireInSettings();

            driveSettings.FollowWireOut = await GetFollowWireOutSettings();

            await PopulateAdvancedDriveSettings(driveSettings);

            // From here on each setting is queried separately, and each one overwrites its default
            // only when the reply has a value.
            var wireSensitivity = await SendHelper.GetNullableInt32("FollowWire.GetBoundaryCorridor()", "max", _mainNode);
            if (wireSensitivity.HasValue)
            {
                driveSettings.CorridorSettings.BoundaryCorridorWidth = wireSensitivity.Value;
            }

            var reverseDistance = await SendHelper.GetNullableInt32("LeaveChargingStation.GetReversingDistance()", "distance", _mainNode);
            if (reverseDistance.HasValue)
            {
                driveSettings.ExitAngles.ReversingDistance = reverseDistance.Value;
            }

            // This query goes to the ultrasonic node rather than the main node.
            var ultrasonicState = await SendHelper.GetNullableInt32("Ultrasonic.GetState()", "state", _ultrasonicNode);
            if (ultrasonicState.HasValue)
            {
                // The raw state is reduced to a flag: values below 3 give 1 and anything else
                // gives 0; for example state 2 gives 1 and state 3 gives 0.
                driveSettings.UltrasonicSettings.UltrasonicEnable = ultrasonicState.Value < 3 ? 1 : 0;
            }

            var searchDistance = await SendHelper.GetNullableInt32("SearchChargingStation.GetDirectSearchChargingStationRange()", "range", _mainNode);
            if (searchDistance.HasValue)
            {
                driveSettings.ChargingStationSettings.ChargingStationRange = searchDistance.Value;
            }

            var mowerHouse = await SendHelper.GetNullableBoolean("ChargingStation.GetMowerHouseInstalled()", "mowerHouseInstalled", _mainNode);
            if (mowerHouse.HasValue)
            {
                driveSettings.ChargingStationSettings.MowerHouseInstalled = mowerHouse.Value;
            }

            // Reads the "enabled" field, which is the same key as the autotimer constant.
            var gpsNoWireEnabled = await SendHelper.GetNullableBoolean("GpsNavigation.GetEnabled()", AutoTimerEnabledValue, _mainNode);
            if (gpsNoWireEnabled.HasValue)
            {
                driveSettings.GpsSettings.GpsNavigationEnabled = gpsNoWireEnabled.Value;
            }

            return driveSettings;
        }

        /// <summary>
        /// Always returns five entries, ids 1 to 5, because every response is added even when the
        /// query returned nothing.
        /// </summary>
        private async Task<IList<FollowWireOut>> GetFollowWireOutSettings()
        {
            var followWireOutSettings = new List<FollowWireOut>();
            for (var i = 1; i <= 5; i++)
            {
                var message = $"FollowWire.GetStartingPointSettings(id:{i})";
                var allResponses = await SendHelper.GetAll(message, _mainNode);
                FollowWireOut followWireOut = JalveLor.Robotics.MowerInterface.Snapshot.SnapshotPropertyApplicator.Applicator<FollowWireOut>(allResponses, Generation.G4);
                // Gives 1 only when the "enabled" field, lower-cased, equals "true", so "True" and
                // "TRUE" count and a missing field gives 0.
                followWireOut.StartPositionEnable = (GetValueOrNull(allResponses, AutoTimerEnabledValue)?.ToLower() == "true") ? 1 : 0;
                followWireOutSettings.Add(followWireOut);
            }
            return followWireOutSettings;
        }

        /// <summary>
        /// Queries the five wire types in a fixed order and keeps only those whose reply could be
        /// fully parsed, so the list holds zero to five entries.
        /// </summary>
        private async Task<IList<FollowWireIn>> GetFollowWireInSettings()
        {
            var wireSettings = new List<FollowWireIn>();
            var wiretypes = new List<WireType> { WireType.Boundary, WireType.Direct, WireType.Guide1, WireType.Guide2, WireType.Guide3 };
            foreach (var wiretype in wiretypes)
            {
                var wireSetting = await GetWireSetting(wiretype);
                if (wireSetting != null)
                {
                    wireSettings.Add(wireSetting);
                }
            }

            return wireSettings;
        }

        /// <summary>
        /// The wire type's integer value is sent as the searchType argument and is also stored as
        /// LoopWire.
        /// </summary>
        private async Task<FollowWireIn> GetWireSetting(WireType wireType)
        {
            var message = "SearchChargingStation.GetAllSettings(searchType:{0})";
            var properties = await SendHelper.GetAll(string.Format(message, (int)wireType), _mainNode);
            // All four conditions must hold; if either field is missing or fails to parse, the
            // method returns null and the wire type is skipped.
            if (properties.TryGetValue(AutoTimerEnabledValue, out var enabledValue) &&
                properties.TryGetValue("delayTime", out var delayTimeValue) &&
                int.TryParse(delayTimeValue.Value, out var delayTime) &&
                bool.TryParse(enabledValue.Value, out var enabled))
            {
                return new FollowWireIn
                {
                    DelayTime = delayTime / 60,
                    FollowWireInEnable = enabled ? 1 : 0,
                    LoopWire = (int)wireType
                };
            }

            return null;
        }

        /// <summary>
        /// Only DrivePastWire is read here; the other advanced settings keep their defaults.
        /// </summary>
        private async Task PopulateAdvancedDriveSettings(DrivingSettings driveSettings)
        {
            var drivePastWire = await SendHelper.GetNullableUInt16("DrivingSettings.GetDrivePastWire()", "distance", _mainNode);
            if (drivePastWire.HasValue)
            {
                driveSettings.AdvancedDriveSettings.DrivePastWire = drivePastWire.Value;
            }
        }

        /// <summary>
        /// Combines component getters, a direct serial-number read and board queries; each value is
        /// copied only when it is present.
        /// </summary>
        private async Task<DeviceInformation> GetDeviceInformation()
        {
            var deviceInformation = new DeviceInformation
            {
                DeviceIdentification = new DeviceIdentification(),
                MowerInformation = new MowerInformation(),
                SoftwareBundleVersionString = new SoftwareBundleVersionString(),
                NodeInfo = new List<NodeInfo>()
            };

            var deviceGroup = await MainBoardComponentInfo.GetDeviceGroup();
            if (deviceGroup.HasValue)
            {
                deviceInformation.DeviceIdentification.DeviceTypeGroup = deviceGroup.Value;
            }

            var deviceType = await MainBoardComponentInfo.GetDeviceType();
            if (deviceType.HasValue)
            {
                deviceInformation.DeviceIdentification.MowerDeviceType = deviceType.Value;
            }

            var deviceVariant = await MainBoardComponentInfo.GetDeviceVariant();
            if (deviceVariant.HasValue)
            {
                deviceInformation.DeviceIdentification.MowerVariantType = deviceVariant.Value;
            }

            var serialNumber = await GetSerialNumber();
            if (serialNumber.HasValue)
            {
                // Serial numbers above int.MaxValue do not fit the int field being filled here.
                deviceInformation.DeviceIdentification.MowerSerialNumber = (int)serialNumber.Value;
            }

            var mainBoardType = await SendHelper.GetString("HwInfo.GetBoardType()", "boardType", _mainNode, null, true);
            if (mainBoardType != null)
            {
                deviceInformation.MowerInformation.MainBoardType = mainBoardType;
            }

            // Queries every registered component again, so this step costs one round of calls per
            // board.
            deviceInformation.NodeInfo = await GetNodeInfo();

            var swVersionString = await SendHelper.GetString(BundleVersionMessage, BundleVersionValue, _mainNode);
            if (swVersionString != null)
            {
                deviceInformation.SoftwareBundleVersionString.VersionString = swVersionString;
            }

            return deviceInformation;
        }

        /// <summary>
        /// The three parts are awaited one after another in the order written, not in parallel.
        /// </summary>
        private async Task<OperatingData> GetOperatingData()
        {
            return new OperatingData
            {
                DeviceOperatingData = await GetDeviceOperatingData(),
                MowerStatisticCounters = await GetStatisticCounters(),
                MowerPublic = await GetMowerPublic()
            };
        }

        /// <summary>
        /// Reads messages by index from 0 up to 50 inclusive, so it returns at most 51 entries.
        /// </summary>
        private async Task<IList<MowerPublic>> GetMowerPublic()
        {
            var mowerPublic = new List<MowerPublic>();
            var indexMax = 50;
            for (int i = 0; i <= indexMax; i++)
            {
                var iterativeMessage = $"Messages.GetMessage(index:{i})";
                // Sent without a node and through the wrapper that turns exceptions into a failed
                // response, so an error ends the loop instead of propagating.
                var response = await SendAndIgnoreException(iterativeMessage);
                if (response.Failed)
                {
                    break;
                }

                // A response without a "code" field is still added. Stopping relies on the code
                // being present and 0.
                if (response.TryGetValue("code", out var code))
                {
                    // TryParse leaves 0 when parsing fails, so a code that is not a valid ushort
                    // also ends the loop, just like a real 0.
                    ushort.TryParse(code.Value, out var number);

                    if (number == 0)
                    {
                        break;
                    }
                }
                mowerPublic.Add(JalveLor.Robotics.MowerInterface.Snapshot.SnapshotPropertyApplicator.Applicator<MowerPublic>(response, Generation.G4));
            }

            return mowerPublic;
        }

        /// <summary>
        /// Catches every exception from the send and returns a response marked Failed, so callers
        /// only check Failed and never handle exceptions from this call.
        /// </summary>
        private async Task<IResponse> SendAndIgnoreException(string message)
        {
            try
            {
                return await SendHelper.ExecFunction(message);
            }
            catch (Exception)
            {
                return new Response
                {
                    Failed = true
                };
            }
        }

        /// <summary>
        /// The collision count fills both the collision field and the collision sum counter with
        /// the same value.
        /// </summary>
        private async Task<MowerStatisticCounters> GetStatisticCounters()
        {
            var mowerStatisticCounters = new MowerStatisticCounters();
            var numberOfCollisions = await SendHelper.GetNullableInt32("Statistics.GetNumberOfCollisions()", "numberOfCollisions", _mainNode);
            if (numberOfCollisions.HasValue)
            {
                mowerStatisticCounters.Collision = numberOfCollisions.Value;
                mowerStatisticCounters.CollisionSumCounter = numberOfCollisions.Value;
            }
            return mowerStatisticCounters;
        }

        /// <summary>
        /// Geofence data is read first; each remaining setting is created or filled only when its
        /// read succeeds, except the headlight settings and the APN fields, which are always
        /// assigned.
        /// </summary>
        private async Task<SystemSettings> GetSystemSettings()
        {
            var systemSettings = new SystemSettings
            {
                SecuritySettings = new SecuritySettings(),
                ComBoardAPNName = new ComBoardAPNName()
            };

            await PopulateGeofenceSettings(systemSettings);

            var ecoMode = await SendHelper.GetNullableBoolean("ChargingStation.GetEcoModeEnabled()", "ecoModeEnabled", _mainNode);
            if (ecoMode.HasValue)
            {
                // Convert.ToInt32 on a bool gives 1 for true and 0 for false.
                systemSettings.EcoMode = new EcoMode()
                {
                    Mode = Convert.ToInt32(ecoMode.Value)
                };
            }

            var currentHeight = await SendHelper.GetNullableUInt8("CuttingHeight.GetHeight()", "height", _mainNode);
            if (currentHeight.HasValue)
            {
                systemSettings.CuttingHeight = new CuttingHeight()
                {
                    CurrentHeight = currentHeight.Value
                };
            }

            var headlightEnabled = await SendHelper.GetNullableUInt8("Headlights.GetScheme()", "scheme", _mainNode);
            if (headlightEnabled.HasValue)
            {
                systemSettings.HeadlightEnabled = new HeadlightEnabled()
                {
                    Headlight = headlightEnabled.Value
                };
            }

            var loopPeriodTime = await SendHelper.GetNullableInt16("LoopReceiver.GetPeriodTime()", "periodTime", _mainNode);
            if (loopPeriodTime.HasValue)
            {
                systemSettings.LoopPeriodTime = new LoopPeriodTime()
                {
                    PeriodTime = loopPeriodTime.Value
                };
            }

            var alarmTime = await SendHelper.GetNullableInt32("TheftProtection.GetAlarmDuration()", "AlarmDuration", _mainNode);
            if (alarmTime.HasValue)
            {
                // Integer division by 60, so for example 150 becomes 2.
                systemSettings.SecuritySettings.AlarmTime = alarmTime.Value / 60;
            }

            // Applied even when the response is marked Failed, since there is no check before the
            // applicator runs.
            var headlightResponse = await SendAndIgnoreException("Headlights.GetAllSettings()");
            systemSettings.HeadlightSettings = JalveLor.Robotics.MowerInterface.Snapshot.SnapshotPropertyApplicator.Applicator<HeadlightSettings>(headlightResponse, Generation.G4);

            // The APN profile comes from the comboard node, and missing fields leave null strings.
            var allResponses = await SendHelper.GetAll("Modem.GetPDPProfile()", _comboardNode);
            systemSettings.ComBoardAPNName.APN = GetValueOrNull(allResponses, "apName");
            systemSettings.ComBoardAPNName.UserName = GetValueOrNull(allResponses, "userName");
            systemSettings.ComBoardAPNName.Password = GetValueOrNull(allResponses, "password");

            return systemSettings;
        }

        /// <summary>
        /// Central point fields are filled only for coordinates that are present, and the point
        /// object is assigned in every case, so missing coordinates leave its defaults.
        /// </summary>
        private async Task PopulateGeofenceSettings(SystemSettings systemSettings)
        {
            var centralPoint = new GeofenceCentralPoint();
            var properties = await SendHelper.GetAll("GeoFence.GetAllSettings()", _mainNode);
            var tenthMicroDegreesDecimalLatitude = GetValueOrNull(properties, "latitude");
            // The DMS seconds are stored in the ...Decimal fields of the central point.
            if (!string.IsNullOrEmpty(tenthMicroDegreesDecimalLatitude))
            {
                var coordinateDMS = GetCoordinate(tenthMicroDegreesDecimalLatitude);
                centralPoint.LatitudeDegree = coordinateDMS.Degree;
                centralPoint.LatitudeMinute = coordinateDMS.Minute;
                centralPoint.LatitudeDecimal = coordinateDMS.Second;
            }

            var tenthMicroDegreesDecimalLongitude = GetValueOrNull(properties, "longitude");
            // Longitude text of three characters or fewer is ignored, which leaves the longitude
            // fields at their defaults.
            if (!string.IsNullOrEmpty(tenthMicroDegreesDecimalLongitude) && tenthMicroDegreesDecimalLongitude.Length > 3)
            {
                var coordinateDMS = GetCoordinate(tenthMicroDegreesDecimalLongitude);
                centralPoint.LongitudeDegree = coordinateDMS.Degree;
                centralPoint.LongitudeMinute = coordinateDMS.Minute;
                centralPoint.LongitudeDecimal = coordinateDMS.Second;
            }
            
            systemSettings.GeofenceCentralPoint = centralPoint;

            var geofenceSensitivity = await SendHelper.GetNullableUInt16("GeoFence.GetRadius()", "radius", _mainNode);
            if (geofenceSensitivity.HasValue)
            {
                systemSettings.GeofenceSensitivity = new GeofenceSensitivity()
                {
                    ProtectionAreaRadiusM = geofenceSensitivity.Value
                };
            }
        }

        /// <summary>
        /// Applies the statistics response to the model, then rescales the four time totals and
        /// adds production time and message count.
        /// </summary>
        private async Task<DeviceOperatingData> GetDeviceOperatingData()
        {
            var properties = await SendHelper.GetAll("Statistics.GetAllStatistics()", _mainNode);
            var childOperatingData = JalveLor.Robotics.MowerInterface.Snapshot.SnapshotPropertyApplicator.Applicator<DeviceOperatingData>(properties, Generation.G4);
            if (childOperatingData != null)
            {
                // Each non-zero total is divided by 3600 and rounded with Math.Round's default
                // round-half-to-even rule, so 5400 becomes 2 and 9000 (2.5) also becomes 2; a zero
                // total is left untouched.
                if (childOperatingData.TotalChargingTime != 0)
                {
                    childOperatingData.TotalChargingTime = Convert.ToInt32(Math.Round(childOperatingData.TotalChargingTime / 3600.0));
                }

                if (childOperatingData.TotalCuttingTime != 0)
                {
                    childOperatingData.TotalCuttingTime = Convert.ToInt32(Math.Round(childOperatingData.TotalCuttingTime / 3600.0));
                }

                if (childOperatingData.TotalRunningTime != 0)
                {
                    childOperatingData.TotalRunningTime = Convert.ToInt32(Math.Round(childOperatingData.TotalRunningTime / 3600.0));
                }

                if (childOperatingData.TotalSearchingTime != 0)
                {
                    childOperatingData.TotalSearchingTime = Convert.ToInt32(Math.Round(childOperatingData.TotalSearchingTime / 3600.0));
                }
            }
                        
            // The production time is stored as a Unix timestamp, and only when both it and the
            // model exist.
            var productionTime = await SendHelper.GetNullableDateTime("System.GetProductionTime()", "productionTime", _mainNode, true);
            if (productionTime.HasValue && childOperatingData != null)
            {
                childOperatingData.DateTimeOfMowerProduction = productionTime.Value.ToUnixTimeStamp();
            }

            // The total message count from the main node fills TotalNumberOfFatalErrors.
            var numberOfMessages = await SendHelper.GetNullableUInt32("Messages.GetNumberOfMessages()", "numberOfMessages", _mainNode);
            if (numberOfMessages.HasValue && childOperatingData != null)
            {
                childOperatingData.TotalNumberOfFatalErrors = (int)numberOfMessages.Value;
            }

            return childOperatingData;
        }

        /// <summary>
        /// The autotimer flag is always set, to 0 when the read fails, and calendar tasks are then
        /// read one by one.
        /// </summary>
        private async Task<Timer> GetTimerSettings()
        {
            var timerSettings = new Timer();
            
            var autoTimerEnabled = await SendHelper.GetNullableBoolean(AutoTimerEnabledMessage, AutoTimerEnabledValue, _mainNode);
            timerSettings.Autotimer = new Autotimer()
            {
                Enabled = autoTimerEnabled.HasValue ? Convert.ToInt32(autoTimerEnabled) : 0
            };
           
            timerSettings.CalendarTasks = await GetCalendarTasks();
            return timerSettings;
        }

        /// <summary>
        /// Reads the task count first, then fetches each task by index from 0 up to count minus
        /// one.
        /// </summary>
        private async Task<List<CalendarTask>> GetCalendarTasks()
        {
            var calendarTasks = new List<CalendarTask>();
            var numberOfTasks = await SendHelper.GetNullableUInt32(NumberOfTasksMessage, NumberOfTasksValue, _mainNode);
            // Without a task count, the method returns an empty list and sends no task queries.
            if (!numberOfTasks.HasValue)
            {
                return calendarTasks;
            }

            for (var i = 0; i < numberOfTasks; i++)
            {
                var task = await SendHelper.ExecFunction(string.Format(GetTaskByIndexMessage, i), _mainNode);
                // A failed task query is skipped silently, so the result can hold fewer tasks than
                // the reported count.
                if (!task.Failed)
                {
                    // Convert.ToUInt32 and Convert.ToBoolean turn a null string into 0 and false,
                    // so a missing field becomes a start or duration of 0 or an unused day.
                    var start = Convert.ToUInt32(GetValueOrNull(task, TaskStartValue, false));
                    var duration = Convert.ToUInt32(GetValueOrNull(task, TaskDurationValue, false));
                    var useOnMonday = Convert.ToBoolean(GetValueOrNull(task, TaskUseOnMondayValue));
                    var useOnTuesday = Convert.ToBoolean(GetValueOrNull(task, TaskUseOnTuesdayValue));
                    var useOnWednesday = Convert.ToBoolean(GetValueOrNull(task, TaskUseOnWednesdayValue));
                    var useOnThursday = Convert.ToBoolean(GetValueOrNull(task, TaskUseOnThursdayValue));
                    var useOnFriday = Convert.ToBoolean(GetValueOrNull(task, TaskUseOnFridayValue));
                    var useOnSaturday = Convert.ToBoolean(GetValueOrNull(task, TaskUseOnSaturdayValue));
                    var useOnSunday = Convert.ToBoolean(GetValueOrNull(task, TaskUseOnSundayValue));
                    // Start and end are the values divided by 60 with integer division; for
                    // example start 28800 and duration 10800 give a start of 480 and an end of
                    // (28800+10800)/60 = 660.
                    var startMinutes = (int)(start / 60);
                    var endTime = (int)((start+duration) / 60);
                    var calendarTask = new CalendarTask()
                    {
                        Start = new CalendarTaskTime(startMinutes),
                        End = new CalendarTaskTime(endTime),
                        Enabled = true
                    };

                    // Days are added in order from Monday to Sunday, one per true flag, and every
                    // task read here is marked Enabled.
                    if (useOnMonday)
                    {
                        calendarTask.EnabledWeekDays.Add(DayOfWeek.Monday);
                    }

                    if (useOnTuesday)
                    {
                        calendarTask.EnabledWeekDays.Add(DayOfWeek.Tuesday);
                    }

                    if (useOnWednesday)
                    {
                        calendarTask.EnabledWeekDays.Add(DayOfWeek.Wednesday);
                    }

                    if (useOnThursday)
                    {
                        calendarTask.EnabledWeekDays.Add(DayOfWeek.Thursday);
                    }

                    if (useOnFriday)
                    {
                        calendarTask.EnabledWeekDays.Add(DayOfWeek.Friday);
                    }

                    if (useOnSaturday)
                    {
                        calendarTask.EnabledWeekDays.Add(DayOfWeek.Saturday);
                    }

                    if (useOnSunday)
                    {
                        calendarTask.EnabledWeekDays.Add(DayOfWeek.Sunday);
                    }

                    // Tasks keep the order of their device indexes, minus any that failed.
                    calendarTasks.Add(calendarTask);
                }
            }

            return calendarTasks;
        }
    }
}
