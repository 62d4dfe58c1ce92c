/*
 * Represents a G3 mower as a set of component objects that share one SendHelper and are built in
 * the constructor. MowerInfo is created first because most later components receive its
 * GetMowerState method as a delegate. Display and Settings also take the concrete MowerInfo, and
 * Settings takes the concrete LoopSensorA. Each component gets a cache flag and an expiry time of
 * 500 ms or 200 ms. Board information is gathered by starting four independent per-board lookups,
 * waiting for all of them, and keeping only those that produced a board. A failed lookup is logged
 * and drops only that board.
 */
using NLog;
using JalveLor.Cpms;
using JalveLor.Robotics.Enumerations;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.G4;
using JalveLor.Robotics.Models;

namespace JalveLor.Robotics.MowerInterface.G3;

public class MowerG3: IMower
{
    /// <summary>
    /// These are the cache expiry times handed to components. Info, status, batteries, lights,
    /// buttons, security, sound, communication, GPS, display and settings get 500 ms. The sensors,
    /// motors, keypad, Bluetooth, frost sensor and charging system get 200 ms.
    /// </summary>
    private readonly TimeSpan _500Ms = new(0, 0, 0, 0, 500);
    private readonly TimeSpan _200Ms = new(0, 0, 0, 0, 200);
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    public MowerG3(SendHelper sendHelper)
    {
        SendHelper = sendHelper;
        // The Bluetooth node goes to BlueTooth and the communication node to MowerInfo, both
        // below.
        var bleBluetoothNode = new MowerNode(37, "BLEPeripheral", null);
        var communicationNode = new MowerNode(36, "ComBoard", null);

        // MowerInfo must be assigned before the components below, which capture
        // MowerInfo.GetMowerState at construction; building them earlier would fail on a null
        // MowerInfo.
        MowerInfo = new MowerInfo(sendHelper, communicationNode, true, _500Ms);
        MowerStatus = new MowerStatus(sendHelper, true, _500Ms);
        BatteryA = new Battery(sendHelper, BatteryType.BatteryA, true, _500Ms);
        BatteryB = new Battery(sendHelper, BatteryType.BatteryB, true, _500Ms);
        Headlights = new Headlights(sendHelper, true, _500Ms);
        
        CollisionSensorA = new CollisionSensor(MowerInfo.GetMowerState, sendHelper,
            CollisionSensorType.CollisionSensorA, true, _200Ms);
        CollisionSensorB = new CollisionSensor(MowerInfo.GetMowerState, sendHelper,
            CollisionSensorType.CollisionSensorB, true, _200Ms);
        CollisionSensorC = new CollisionSensor(MowerInfo.GetMowerState, sendHelper,
            CollisionSensorType.CollisionSensorC, true, _200Ms);
        CollisionSensorD = new CollisionSensor(MowerInfo.GetMowerState, sendHelper,
            CollisionSensorType.CollisionSensorD, true, _200Ms);

        LiftSensorA = new LiftSensor(sendHelper, LiftSensorType.LiftSensorA, true, _200Ms);
        LiftSensorB = new LiftSensor(sendHelper, LiftSensorType.LiftSensorB, true, _200Ms);
        LiftSensorC = new LiftSensor(sendHelper, LiftSensorType.LiftSensorC, true, _200Ms);
        LiftSensorD = new LiftSensor(sendHelper, LiftSensorType.LiftSensorD, true, _200Ms);

        LoopSensorA = new LoopSensor(MowerInfo.GetMowerState, sendHelper, LoopSensorType.LoopSensorA, true, _200Ms);
        LoopSensorB = new LoopSensor(MowerInfo.GetMowerState, sendHelper, LoopSensorType.LoopSensorB, true, _200Ms);
        LoopSensorC = new LoopSensor(MowerInfo.GetMowerState, sendHelper, LoopSensorType.LoopSensorC, true, _200Ms);
        LoopSensorD = new LoopSensor(MowerInfo.GetMowerState, sendHelper, LoopSensorType.LoopSensorD, true, _200Ms);
        LoopSensorE = new LoopSensor(MowerInfo.GetMowerState, sendHelper, LoopSensorType.LoopSensorE, true, _200Ms);
        LoopSensorF = new LoopSensor(MowerInfo.GetMowerState, sendHelper, LoopSensorType.LoopSensorF, true, _200Ms);

        TiltSensorA = new TiltSensor(sendHelper, true, _200Ms);
        TiltSensorB = new TiltSensor(sendHelper, true, _200Ms);
        UltrasonicSensor = new UltraSonicSensor(sendHelper, true, _200Ms);
        CuttingHeightMotor = new CuttingHeightMotor(MowerInfo.GetMowerState, sendHelper, true, _200Ms);
        CuttingDiskMotorA = new CuttingDiskMotor(MowerInfo.GetMowerState, sendHelper, true, _200Ms);
        WheelMotorA = new WheelMotor(MowerInfo.GetMowerState, sendHelper, true, _200Ms);
        StopButton = new StopButton(sendHelper, true, _500Ms);
        Security = new Security(sendHelper, true, _500Ms);
        SoundUnit = new SoundUnit(MowerInfo.GetMowerState, sendHelper, true, _500Ms);
        ComBoard = new ComBoard(MowerInfo.GetMowerState, sendHelper, true, _500Ms);
        Gps = new Gps(MowerInfo.GetMowerState, sendHelper, true, _500Ms);
        // The casts to MowerInfo and LoopSensor rely on these properties still holding the
        // concrete objects created above. Display is the only component built with caching
        // disabled.
        Display = new Display(MowerInfo.GetMowerState, (MowerInfo)MowerInfo, sendHelper, false, _500Ms);
        Keypad = new KeypadP16(MowerInfo.GetMowerState, sendHelper, true, _200Ms);
        Settings = new MowerSettings((LoopSensor)LoopSensorA, (MowerInfo)MowerInfo, sendHelper, true, _500Ms);
        BlueTooth = new BlueTooth(bleBluetoothNode, sendHelper, true, _200Ms);
        FrostSensor = new FrostSensor(sendHelper, true, _200Ms);
        ChargingSystem = new ChargingSystem(sendHelper, true, _200Ms);
    }

    public Generation Generation => Generation.G3;
    
    public IMowerInfo MowerInfo { get; set; }
    public IMowerStatus MowerStatus { get; set; }
    public IBattery BatteryA { get; set; }
    public IBattery BatteryB { get; set; }
    public IHeadlights Headlights { get; set; }
    public ICuttingHeightMotor CuttingHeightMotor { get; set; }
    public ICuttingDiskMotor CuttingDiskMotorA { get; set; }
    public ICuttingDiskMotor CuttingDiskMotorB { get; set; }
    public ICuttingDiskMotor CuttingDiskMotorC { get; set; }
    public IWheelMotor WheelMotorA { get; set; }
    public IStopButton StopButton { get; set; }
    public ISecurity Security { get; set; }
    public ILiftSensor LiftSensorA { get; set; }
    public ILiftSensor LiftSensorB { get; set; }
    public ILiftSensor LiftSensorC { get; set; }
    public ILiftSensor LiftSensorD { get; set; }
    public ILoopSensor LoopSensorA { get; set; }
    public ILoopSensor LoopSensorB { get; set; }
    public ILoopSensor LoopSensorC { get; set; }
    public ILoopSensor LoopSensorD { get; set; }
    public ILoopSensor LoopSensorE { get; set; }
    public ILoopSensor LoopSensorF { get; set; }
    public ITiltSensor TiltSensorA { get; set; }
    public ITiltSensor TiltSensorB { get; set; }
    public IUltrasonicSensor UltrasonicSensor { get; set; }
    public ICollisionSensor CollisionSensorA { get; set; }
    public ICollisionSensor CollisionSensorB { get; set; }
    public ICollisionSensor CollisionSensorC { get; set; }
    public ICollisionSensor CollisionSensorD { get; set; }
    public ISoundUnit SoundUnit { get; set; }
    public IComBoard ComBoard { get; set; }
    public IGPS Gps { get; set; }
    public IKeypad Keypad { get; set; }
    public IDisplay Display { get; set; }
    public IMowerSettings Settings { get; set; }
    public IBlueTooth BlueTooth { get; set; }
    public IFrostSensor FrostSensor { get; set; }
    public IWifiBle WifiBle { get; set; }
    public ICuttingDeck CuttingDeck { get; set; }
    public IChargingSystem ChargingSystem { get; set; }
    public IToplights Toplights { get; set; }

    protected SendHelper SendHelper { get; set; }

    /// <summary>
    /// Every family and command is ignored, so events never change component state for this
    /// generation.
    /// </summary>
    public void HandleEvent(string family, string command, IResponse e = null!)
    {
        // Not handled in 3rd
    }

#pragma warning disable CS0618
    [Obsolete("Use MowerInfo.GetPartDataForNodeAsync instead")]
    public Task<Part> GetPartDataForNodeAsync(IMowerNode node)
    {
        return MowerInfo.GetPartDataForNodeAsync(node);
    }
#pragma warning restore CS0618

    /// <summary>
    /// Builds a new one-item list on each call, holding CuttingDiskMotorA, the only cutting disk
    /// motor this constructor creates.
    /// </summary>
    public IReadOnlyList<ICuttingDiskMotor> GetCuttingDiskMotorsForGroup() => new List<ICuttingDiskMotor> 
    {
        CuttingDiskMotorA
    };

    public async Task<MowerBoardCollection> GetMowerBoardCollection(IEnumerable<IMowerNode> nodeList)
    {
        var boardCollection = new MowerBoardCollection();
        
        // All four lookups start before any await, so their requests run concurrently. A null
        // ComBoard, Display or UltrasonicSensor yields no board rather than an error.
        var mainBoardTask = GetMowerBoardOrDefault(MowerInfo.MainBoardComponentInfo, "Main");
        var comBoardTask = GetMowerBoardOrDefault(ComBoard?.ComponentInfo, "ComBoard");
        var displayTask = GetMowerBoardOrDefault(Display?.ComponentInfo, "HMI");
        var ultrasonicTask = GetMowerBoardOrDefault(UltrasonicSensor?.ComponentInfo, "Ultrasonic");

        // This array order, not the start order above, sets the order in which boards are added:
        // ComBoard, Main, Ultrasonic, HMI.
        var tasks = new[] {comBoardTask, mainBoardTask, ultrasonicTask, displayTask};

        // GetMowerBoardOrDefault catches its own exceptions, so WhenAll completes normally and
        // reading Result below does not block.
        await Task.WhenAll(tasks);
        
        foreach (var task in tasks)
        {
            if (task.Result != null)
                boardCollection.Add(task.Result);
        }

        return boardCollection;
    }

    /// <summary>
    /// Returns null instead of throwing when the component is missing, the data is incomplete, the
    /// board is a 0.0 placeholder, or any call fails.
    /// </summary>
    private async Task<MowerBoard?> GetMowerBoardOrDefault(IComponentInfo? componentInfo, string nodeName)
    {
        try
        {
            if (componentInfo == null) return null;
            // The four reads start before the await so they run concurrently.
            var boardTypeIdTask = componentInfo.GetBoardId(false);
            var serialNumberTask = componentInfo.GetSerialNumber(false);
            var productionTimeTask = componentInfo.GetProductionDate(false);
            var uIdTask = componentInfo.GetUId();

            await Task.WhenAll(boardTypeIdTask, serialNumberTask, productionTimeTask, uIdTask);

            var boardVersion = boardTypeIdTask.Result;
            var serial = serialNumberTask.Result;
            var productionTime = productionTimeTask.Result;
            var uId = uIdTask.Result;

            // Version, serial and production date are required. The UId may be null and is still
            // passed to MowerBoard.
            if (boardVersion == null || serial == null || productionTime == null)
            {
                _logger.Warn("Failed to get board inforamtion for node: {NodeName}. BoardInfo: {@BoardInfo}", nodeName, new { boardVersion, serial, productionTime, uId });
                return null;
            }

            // Both conditions must hold: version 0.0 with serial 0 is dropped, but version 0.0
            // with serial 1234 is kept.
            if (boardVersion.CompareTo(new Version(0,0)) == 0 && serial == 0)
            {
                _logger.Warn("Ignoring board for node: {NodeName}. Since board type is 0.0 and serial number is 0", nodeName);
                return null;
            }

            return new MowerBoard(boardVersion, serial.Value, productionTime.Value, nodeName, uId);
        }
        catch(Exception e)
        {
            // Logging and then falling through to return null keeps one failing board from failing
            // the whole collection.
            _logger.Error(e);
        }
        return null;
    }
}
