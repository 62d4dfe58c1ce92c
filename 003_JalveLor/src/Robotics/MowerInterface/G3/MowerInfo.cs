/*
 * Reads and writes a third-generation mower by sending text messages through the shared SendHelper
 * and picking values out of the key-value replies. Four board components, built in the constructor
 * with the same SendHelper and cache settings, supply the board details. GetConfiguration,
 * GetSnapshot and GetPartDataForNodeAsync combine these details with the mower's own values.
 * Values marked CacheInclude go through GetPropertyValue and the component cache. State, setters
 * and snapshot sections send their message through SendHelper directly, and
 * SnapshotPropertyApplicator turns the snapshot replies into model classes using the G3 keys.
 */
using System.Collections.Generic;
using NLog;
using JalveLor.Cpms;
using JalveLor.Robotics.Enumerations;
using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Robotics.Models.Snapshot.Comboard;
using JalveLor.Robotics.Models.Snapshot.DeviceInformation;
using JalveLor.Robotics.Models.Snapshot.DriveSettings;
using JalveLor.Robotics.Models.Snapshot.GPS;
using JalveLor.Robotics.Models.Snapshot.MMI;
using JalveLor.Robotics.Models.Snapshot.Settings;
using JalveLor.Robotics.Models.Snapshot.Statistics;
using JalveLor.Robotics.Models.Snapshot.Timer;
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.G3.Components;
using JalveLor.Robotics.MowerInterface.Models;
using JalveLor.Robotics.MowerInterface.Snapshot;
using GeofenceSensitivity = JalveLor.Robotics.Models.Snapshot.GPS.GeofenceSensitivity;
using Timer = JalveLor.Robotics.Models.Snapshot.Timer.Timer;

namespace JalveLor.Robotics.MowerInterface.G3;

/// <summary>
/// Mower information of a third-generation mower: identity, state and configuration read through
/// the DeviceInformation messages of its single node, with the board infos of the main board,
/// communication board, display and ultrasonic board.
/// </summary>
public class MowerInfo : ComponentBase, IMowerInfo
{
    private const string DeviceIdentificationMessage = "DeviceInformation.GetDeviceIdentification()";
    private const string MowerInformationMessage = "DeviceInformation.GetMowerInformation()";
    private const string BundleVersionMessage = "DeviceInformation.GetSwBundleVersionString()";
    /// <summary>
    /// The {0} placeholder is filled with string.Format. The serial number is written bare.
    /// </summary>
    private const string SetSerialNumberMessage = "DeviceInformation.SetMowerSerialNo(mowerSerialNo:{0})";
    private const string SetWheelMotorTypeMessage = "DeviceInformation.SetWheelMotorType(wheelMotorType:{0})";
    /// <summary>
    /// The id is placed between quotes in the message text, unlike the numeric setters.
    /// </summary>
    private const string SetLandelioIdMessage = "SystemSettings.SetLandelioId(landelioId:\"{0}\")";
    private const string UserMowerNameMessage = "SystemSettings.GetUserMowerName()";
    private const string StatusMessage = "CurrentStatus.GetStatus()";
    private const string RealTimeDataMessage = "RealTimeData.GetSensorData()";
    private const string SerialNumberValue = "mowerSerialNo";
    private const string BundleVersionValue = "versionString";
    private const string UserMowerNameValue = "userMowerName";
    private const string HostMessageValue = "hostMessage";
    private const string StopButtonValue = "stopbutton";
    private const string LiftValue = "lift";
    private const string CollisionValue = "collision";
    /// <summary>
    /// Host message telling that the PIN code must be entered, i.e. the mower is locked.
    /// </summary>
    private const ushort EnterPinCodeHostMessage = 39;

    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Used only to tell whether a node passed to GetPartDataForNodeAsync is the communication
    /// node, by comparing node types.
    /// </summary>
    private readonly MowerNode _comNode;
    private readonly ComInfoComponent _comInfo;
    private readonly DisplayComponent _displayInfo;
    private readonly UltrasonicComponent _ultrasonicInfo;

    /// <summary>
    /// Every board component shares this SendHelper and cache setting. Only the display component
    /// is also handed this MowerInfo.
    /// </summary>
    public MowerInfo(SendHelper sendHelper, MowerNode comNode, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, cacheEnabled, expiresAfter)
    {
        _comNode = comNode;
        MainBoardComponentInfo = new MainboardComponent(sendHelper, cacheEnabled, expiresAfter);
        _comInfo = new ComInfoComponent(sendHelper, cacheEnabled, expiresAfter);
        _displayInfo = new DisplayComponent(this, sendHelper, cacheEnabled, expiresAfter);
        _ultrasonicInfo = new UltrasonicComponent(sendHelper, cacheEnabled, expiresAfter);
    }

    /// <summary>
    /// Typed as the interface, but always holds a MainboardComponent, which GetConfiguration relies
    /// on when it casts.
    /// </summary>
    public IMainBoardComponent MainBoardComponentInfo { get; }

    /// <summary>
    /// Marked CacheInclude, so the owner's Cache finds it by reflection. Cache.BeginUpdate sets it
    /// back to null before a renewal.
    /// </summary>
    [CacheInclude]
    protected uint? SerialNumber { get; set; }

    /// <summary>
    /// nameof ties the read to the cached SerialNumber property. mowerSerialNo is the key in the
    /// identification reply, and null is the fallback.
    /// </summary>
    public async Task<uint?> GetSerialNumber(bool cached = true) =>
        await GetPropertyValue<uint?>(nameof(SerialNumber), DeviceIdentificationMessage, SerialNumberValue, null, cached);

    /// <summary>
    /// Always asks the mower; defaultValue when it does not answer.
    /// </summary>
    public async Task<string> GetBundleVersion(string defaultValue = "", bool cached = true)
    {
        // The cached argument is not passed on, so every call sends the message.
        var response = await SendHelper.ExecFunction(BundleVersionMessage);
        // A failed reply and a reply without versionString both give defaultValue.
        // GetConfiguration passes null, so a missing version shows as null there rather than as an
        // empty string.
        return !response.Failed && response.TryGetValue(BundleVersionValue, out var version) ? version.Value : defaultValue;
    }

    /// <summary>
    /// Stop button, lift and collision come from the real-time sensor data (lift and collision
    /// are bit masks, any set bit counts), the lock from the status host message asking for the
    /// PIN code. A value the mower does not give keeps the MowerState default.
    /// </summary>
    public async Task<MowerState> GetMowerState()
    {
        var mowerState = new MowerState();
        // A single reply from the sensor data message holds the stop button, lift and collision
        // values.
        var sensorData = await SendHelper.GetAll(RealTimeDataMessage);
        if (sensorData.TryGetValue(StopButtonValue, out var stopButton))
            mowerState.StopButtonActive = SendHelper.ConvertToNullableBool(stopButton.Value) == true;
        if (sensorData.TryGetValue(LiftValue, out var lift))
            mowerState.Lifted = Convert.ToByte(lift.Value) != 0;
        if (sensorData.TryGetValue(CollisionValue, out var collision))
            mowerState.Collision = Convert.ToByte(collision.Value) != 0;

        // When the status message is not answered this is null. null == 39 is false, so an
        // unanswered mower counts as unlocked.
        var hostMessage = await SendHelper.GetNullableUInt16(StatusMessage, HostMessageValue);
        mowerState.Locked = hostMessage == EnterPinCodeHostMessage;
        return mowerState;
    }

    public async Task<bool> SetSerialNumber(uint serialNumber) =>
        !(await SendHelper.ExecFunction(string.Format(SetSerialNumberMessage, serialNumber))).Failed;

    /// <summary>
    /// Writing 0 is how the serial number is reset, through the same message as SetSerialNumber.
    /// </summary>
    public Task<bool> ResetSerialNumber() => SetSerialNumber(0);

    /// <summary>
    /// True unless the reply is marked Failed. Any other content of the reply is ignored.
    /// </summary>
    public async Task<bool> SetLandelioId(string landelioId) =>
        !(await SendHelper.ExecFunction(string.Format(SetLandelioIdMessage, landelioId))).Failed;

    public async Task<bool> SetWheelMotorType(int motorType) =>
        !(await SendHelper.ExecFunction(string.Format(SetWheelMotorTypeMessage, motorType))).Failed;

    public Task<string> GetUserMowerName() => SendHelper.GetString(UserMowerNameMessage, UserMowerNameValue);

    /// <summary>
    /// The main board is always read; the communication board, display (HMI) and ultrasonic board
    /// only when their flag is set.
    /// </summary>
    public async Task<Configuration> GetConfiguration(bool hasComboard = true, bool hasHmi = true, bool hasUltrasonic = true)
    {
        // Cast back from the interface to reach the device type, variant and group getters, which
        // the interface does not declare here.
        var mainBoard = (MainboardComponent)MainBoardComponentInfo;
        // Serial number and device type are requested with cached false. Variant and group use the
        // default cached read.
        var configuration = new Configuration
        {
            SerialNumber = (await GetSerialNumber(false))?.ToString(),
            DeviceType = (await mainBoard.GetDeviceType(false))?.ToString(),
            DeviceVariant = (await mainBoard.GetDeviceVariant())?.ToString(),
            DeviceTypeGroup = (await mainBoard.GetDeviceGroup())?.ToString(),
            SwBundleVersion = await GetBundleVersion(null)
        };
        // Must run before the next line, which copies the main board's production time to the
        // configuration as a whole.
        await FillBoard(mainBoard, configuration.MainBoard);
        configuration.ProductionTime = configuration.MainBoard.ProductionTime;

        // The board object is created inside the call and attached only when its flag is set.
        // Otherwise this method leaves that board property untouched.
        if (hasComboard)
            await FillBoard(_comInfo, configuration.ComBoard = new Models.ComBoard());
        if (hasHmi)
            await FillBoard(_displayInfo, configuration.MmiBoard = new MmiBoard());
        if (hasUltrasonic)
            await FillBoard(_ultrasonicInfo, configuration.UltrasonicBoard = new UltrasonicBoard());

        return configuration;
    }

    [Obsolete("This method is deprecated, functionality exists in implementations of IDeviceQuery instead")]
    public Dictionary<string, string> GetDeviceIdentification(Configuration config)
    {
        // A board the configuration lacks gives a null value under its key instead of a missing
        // key, because of the ?. reads.
        return new Dictionary<string, string>
        {
            { "serialnumber", config.SerialNumber },
            { "mainboarduid", config.MainBoard?.Id },
            { "comboarduid", config.ComBoard?.Id },
            { "mmiboarduid", config.MmiBoard?.Id },
            { "ultrasonicboarduid", config.UltrasonicBoard?.Id }
        };
    }

    /// <summary>
    /// Each chosen section is read with the G3 keys of the snapshot classes; a message the mower
    /// does not answer leaves its part at the defaults. The fingerprint is always read.
    /// </summary>
    public async Task<SnapshotModel> GetSnapshot(bool deviceInfo, bool systemSettings, bool timer, bool driveSettings, bool operatingData)
    {
        // The fingerprint asks every board for its UId, including the boards that GetConfiguration
        // can leave out, and uses cached reads throughout.
        var snapshot = new SnapshotModel(null)
        {
            Fingerprint = new Fingerprint
            {
                Serialnumber = (await GetSerialNumber())?.ToString(),
                MainBoardUId = await MainBoardComponentInfo.GetUId(),
                ComboardUId = await _comInfo.GetUId(),
                MmiBoardUId = await _displayInfo.GetUId(),
                UltrasonicBoardUId = await _ultrasonicInfo.GetUId()
            }
        };
        // The top-level serial number is copied from the fingerprint, so both always agree.
        snapshot.Serialnumber = snapshot.Fingerprint.Serialnumber;

        // The sections are read one after another, each awaited message by message. A section
        // whose flag is false stays unset on the snapshot.
        if (deviceInfo)
            snapshot.DeviceInformation = new DeviceInformation
            {
                DeviceIdentification = await Read<DeviceIdentification>(DeviceIdentificationMessage),
                MowerInformation = await Read<MowerInformation>(MowerInformationMessage),
                SoftwareBundleVersionString = await Read<SoftwareBundleVersionString>(BundleVersionMessage)
            };

        if (systemSettings)
            snapshot.SystemSettings = new SystemSettings
            {
                MmiSettings = await Read<MmiSettings>("SystemSettings.GetMmiSettings()"),
                SecuritySettings = await Read<SecuritySettings>("SystemSettings.GetSecuritySettings()"),
                LoopPeriodTime = await Read<LoopPeriodTime>("SystemSettings.GetLoopPeriodTime()"),
                EcoMode = await Read<EcoMode>("SystemSettings.GetEcoMode()"),
                CuttingHeight = await Read<CuttingHeight>("SystemSettings.GetCuttingHeight()"),
                GeofenceCentralPoint = await Read<GeofenceCentralPoint>("SystemSettings.GetGeofenceCentralPoint(cmdInitiator: 0)"),
                GeofenceSensitivity = await Read<GeofenceSensitivity>("SystemSettings.GetGeofenceSensitivity(cmdInitiator: 0)"),
                ComBoardDnsName = await Read<ComBoardDnsName>("SystemSettings.GetComBoardDnsName()"),
                ComBoardAPNName = await Read<ComBoardAPNName>("SystemSettings.GetComBoardAPNName()"),
                HeadlightSettings = await Read<HeadlightSettings>("Headlights.GetAllSettings()")
            };

        if (timer)
            snapshot.Timer = new Timer { TimeTable = await Read<Robotics.Models.Snapshot.Timer.TimeTable>("Timer.GetTimeTable()") };

        if (driveSettings)
            snapshot.DrivingSettings = new DrivingSettings
            {
                SubAreaSettings = await Read<SubareaSettings>("DrivingSettings.GetSubareaSettings(subareaId:0)")
            };

        if (operatingData)
            snapshot.OperatingData = new OperatingData
            {
                DeviceOperatingData = await Read<DeviceOperatingData>("OperatingData.GetOperatingData()"),
                MowerStatisticCounters = await Read<MowerStatisticCounters>("OperatingData.GetMowerStatisticCounters()")
            };

        return snapshot;
    }

    /// <summary>
    /// G3 nodes carry no CPMS part records, so the part is made from the board info: the
    /// communication board for the communication node, else the main board. Null when the board
    /// gives no serial number.
    /// </summary>
    public async Task<Part> GetPartDataForNodeAsync(IMowerNode deviceNode)
    {
        // The communication board is chosen only when a node is given, a communication node is
        // known and the two node types are equal. A null node or a null communication node falls
        // back to the main board.
        IComponentInfo board = deviceNode != null && _comNode != null && deviceNode.Type == _comNode.Type ? _comInfo : MainBoardComponentInfo;
        var serialNumber = await board.GetSerialNumber();
        if (serialNumber == null)
        {
            // Logs the node name as a structured property. A null node logs null.
            _logger.Warn("No part data for node {Node}", deviceNode?.Name);
            return null;
        }

        // The board's id is used as the part revision. A board without an id gives a null revision
        // but still returns a part.
        return new Part { Serialnumber = serialNumber.ToString(), Revision = (await board.GetBoardId())?.ToString() };
    }

    /// <summary>
    /// The whole reply of the message goes to the applicator together with Generation.G3, which
    /// fills a new T from the matching response keys.
    /// </summary>
    private async Task<T> Read<T>(string message) where T : new() =>
        SnapshotPropertyApplicator.Applicator<T>(await SendHelper.GetAll(message), Generation.G3);

    /// <summary>
    /// Writes into the board object given by the caller, one value per awaited read. Each read goes
    /// through the component's default cached getters.
    /// </summary>
    private static async Task FillBoard(ComponentBoardBase info, BaseBoardInfo board)
    {
        board.SerialNumber = (await info.GetSerialNumber())?.ToString();
        board.Type = (await info.GetBoardId())?.ToString();
        // A missing production date becomes the default value of the ProductionTime type instead
        // of null.
        board.ProductionTime = await info.GetProductionDate() ?? default;
        board.SoftwareVersion = await info.GetSoftwareVersion();
        board.BootSoftwareVersion = await info.GetBootSoftwareVersion();
    }
}
