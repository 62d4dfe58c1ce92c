/*
 * Reads the identity configuration of a cutting deck and its attached magnetic sensor, loop
 * receiver and cutting motor boards through SendHelper into a Configuration whose main and MMI
 * boards stay null. The constructor fixes every node once, GetConfiguration queries them board by
 * board, and GetAllExpectedNodes flattens the same nodes into one list. GetSnapshot yields no
 * snapshot.
 */
using JalveLor.Robotics.MowerInterface.Models;
using JalveLor.Robotics.Models.Snapshot;

namespace JalveLor.Robotics.MowerInterface.G4;

public class CuttingDeckDeviceInfo : DeviceInfoG4
{
    private readonly MowerNode _cuttingDeckNode;
    private readonly IReadOnlyList<MowerNode> _cuttingMotorNodes;
    private readonly IReadOnlyList<MowerNode> _loopReceiverNodes;
    private readonly IReadOnlyList<MowerNode> _magnetic3DSensorNodes;

    public CuttingDeckDeviceInfo(SendHelper sendHelper) : base(sendHelper)
    {
        _cuttingDeckNode = new MowerNode(0x2C, "ControlBoardFront");
        // The three motor nodes share one address and differ only by name, as do the nodes in each
        // list below.
        _cuttingMotorNodes = new List<MowerNode>
        {
            new(0x2D, "CuttingMotorG4B_C"),
            new(0x2D, "CuttingMotorG4B_L"),
            new(0x2D, "CuttingMotorG4B_R")
        };

        _loopReceiverNodes = new List<MowerNode>
        {
            new(0x2B, "LoopReceiver_FC"),
            new(0x2B, "LoopReceiver_FR"),
            new(0x2B, "LoopReceiver_FL")
        };

        _magnetic3DSensorNodes = new List<MowerNode>()
        {
            new(0x29, "Magnetic3DSensor_Charger"),
            new(0x29, "Magnetic3DSensor_Deck"),
            new(0x29, "Magnetic3DSensor_FR"),
            new(0x29, "Magnetic3DSensor_FL")
        };
    }

    public override async Task<Models.Configuration?> GetConfiguration(bool hasComboard = true, bool hasHmi = true,
        bool hasUltrasonic = true)
    {
        var configuration = new Models.Configuration
        {
            MainBoard = null,
            MmiBoard = null,
            CuttingDeckBoard = new CuttingDeckBoard()
        };

        // One provider fills the base fields of the deck board first and is then reused for every
        // sensor and motor board below.
        var configProvider = GetConfigProvider();
        await configProvider.PopulateBaseConfigForBoard(_cuttingDeckNode, configuration.CuttingDeckBoard);

        configuration.DeviceTypeGroup =
            await SendHelper.GetString("CuttingDeckInfo.GetDeviceGroup()", "group", _cuttingDeckNode);
        // DeviceType and DeviceVariant each send GetModel() again and read a different field from
        // it, so the model is queried twice.
        configuration.DeviceType =
            await SendHelper.GetString("CuttingDeckInfo.GetModel()", "deviceType", _cuttingDeckNode);
        configuration.DeviceVariant =
            await SendHelper.GetString("CuttingDeckInfo.GetModel()", "deviceVariant", _cuttingDeckNode);
        // The serial and product id are recorded raw, unset values included.
        configuration.SerialNumber = await SendHelper.GetString("CuttingDeckInfo.GetSerialNumber()", "serialNumber",
            _cuttingDeckNode);
        configuration.ProductHid =
            await SendHelper.GetString("CuttingDeckInfo.GetLandelioId()", LandelioIdValue, _cuttingDeckNode);
        // The production time comes from the time field of a full function response rather than
        // from a string getter.
        var prodResponse = await SendHelper.ExecFunction("CuttingDeckInfo.GetProductionTime()", _cuttingDeckNode);
        configuration.ProductionTime = GetDateFromUnixOrDefault(prodResponse, "time");

        // Boards are awaited one after another and appended in node-list order, so
        // MagneticBoards[i] belongs to _magnetic3DSensorNodes[i], and likewise for loops and
        // disks.
        foreach (var sensorNode in _magnetic3DSensorNodes)
        {
            var magneticBoard = new MagneticBoard();
            await configProvider.PopulateBaseConfigForBoard(sensorNode, magneticBoard);
            configuration.MagneticBoards.Add(magneticBoard);
        }

        foreach (var sensorNode in _loopReceiverNodes)
        {
            var loopBoard = new LoopBoard();
            await configProvider.PopulateBaseConfigForBoard(sensorNode, loopBoard);
            configuration.LoopBoards.Add(loopBoard);
        }

        foreach (var sensorNode in _cuttingMotorNodes)
        {
            var cuttingDiskBoard = new CuttingDiskBoard();
            await configProvider.PopulateBaseConfigForBoard(sensorNode, cuttingDiskBoard);
            configuration.CuttingDisks.Add(cuttingDiskBoard);
        }

        return configuration;
    }

    public override Task<SnapshotModel?> GetSnapshot(bool deviceInfo, bool systemSettings, bool timer,
        bool driveSettings, bool operatingData) => Task.FromResult<SnapshotModel?>(null);

    /// <summary>
    /// Order is deck, motors, loop receivers, magnetic sensors, giving 1 + 3 + 3 + 4 = 11 nodes;
    /// this differs from the query order in GetConfiguration.
    /// </summary>
    internal IReadOnlyList<MowerNode> GetAllExpectedNodes()
    {
        var nodes = new List<MowerNode> { _cuttingDeckNode };
        nodes.AddRange(_cuttingMotorNodes);
        nodes.AddRange(_loopReceiverNodes);
        nodes.AddRange(_magnetic3DSensorNodes);
        return nodes;
    }
}
