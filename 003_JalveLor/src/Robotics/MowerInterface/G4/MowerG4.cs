using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using JalveLor.Cpms;
using JalveLor.Robotics.Enumerations;
using JalveLor.Robotics.Models;
using JalveLor.Robotics.MowerInterface.G4.Components;

namespace JalveLor.Robotics.MowerInterface.G4;

/// <summary>
/// Linked (fourth-generation) mower: the base of the G4 models and stations. It holds every
/// component over one shared SendHelper; a bare instance only knows the main node and its info.
/// </summary>
public class MowerG4 : IMower
{
    protected static readonly TimeSpan Expire200Ms = TimeSpan.FromMilliseconds(200);
    protected static readonly TimeSpan Expire500Ms = TimeSpan.FromMilliseconds(500);
    protected static readonly TimeSpan ExpireOneSecond = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Imbalanced blade detector groups for the main disk and the edge (second) disk.
    /// </summary>
    protected const string ImbalancedBladeDetectorGroupMain = "Main";
    protected const string ImbalancedBladeDetectorGroupEdge = "Edge";

    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    public MowerG4(SendHelper sendHelper)
    {
        SendHelper = sendHelper;
        MainNode = new MowerNode(40, "Main");
        // Models replace this with their own info; a bare mower still reads its main board.
        MowerInfo = new MowerInfo(sendHelper, MainNode, new MowerNode(40, "MainInstaller"), null, null, null, null, null, null,
            null, null, null, null, null, null, null, null, true, ExpireOneSecond);
    }

    public Generation Generation => Generation.G4;

    public MowerNode MainNode { get; set; }

    public IMowerInfo MowerInfo { get; set; }
    public IMowerStatus MowerStatus { get; set; }
    public IBattery BatteryA { get; set; }
    public IBattery BatteryB { get; set; }
    public IHeadlights Headlights { get; set; }
    public ISoundUnit SoundUnit { get; set; }
    public ICollisionSensor CollisionSensorA { get; set; }
    public ICollisionSensor CollisionSensorB { get; set; }
    public ICollisionSensor CollisionSensorC { get; set; }
    public ICollisionSensor CollisionSensorD { get; set; }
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
    public IComBoard ComBoard { get; set; }
    public IGPS Gps { get; set; }
    public IKeypad Keypad { get; set; }
    public IDisplay Display { get; set; }
    public IMowerSettings Settings { get; set; }
    public IBlueTooth BlueTooth { get; set; }
    public IWifiBle WifiBle { get; set; }
    public IFrostSensor FrostSensor { get; set; }
    public ICuttingDeck CuttingDeck { get; set; }
    public IChargingSystem ChargingSystem { get; set; }
    public IToplights Toplights { get; set; }

    public IFileSystem FileSystem { get; set; }
    public IFirmware Firmware { get; set; }
    public IFoldingSensor FoldingSensor { get; set; }
    public IFota Fota { get; set; }
    public IJogWheel JogWheel { get; set; }
    public ILed Led { get; set; }
    public IMainSwitch MainSwitch { get; set; }
    public IRadar Radar { get; set; }
    public IRadio Radio { get; set; }
    public IRtk Rtk { get; set; }
    public ITaillights Taillights { get; set; }
    public IWheelMotorBrush WheelMotorBrush { get; set; }

    protected SendHelper SendHelper { get; }

    /// <summary>
    /// A bare G4 mower routes no events; models with event components override this.
    /// </summary>
    public virtual void HandleEvent(string family, string command, IResponse e = null)
    {
    }

#pragma warning disable CS0618
    [Obsolete("Use MowerInfo.GetPartDataForNodeAsync instead")]
    public Task<Part> GetPartDataForNodeAsync(IMowerNode mowerNode)
    {
        return MowerInfo.GetPartDataForNodeAsync(mowerNode);
    }
#pragma warning restore CS0618

    /// <summary>
    /// With no group type defined every cutting disk motor the mower has is in the group.
    /// </summary>
    public virtual IReadOnlyList<ICuttingDiskMotor> GetCuttingDiskMotorsForGroup()
    {
        return new[] { CuttingDiskMotorA, CuttingDiskMotorB, CuttingDiskMotorC }.Where(m => m != null).ToList();
    }

    /// <summary>
    /// Reads every listed node's board in parallel, in list order; a node whose board cannot be
    /// read, or that reports board 0.0 with serial 0, is left out.
    /// </summary>
    public async Task<MowerBoardCollection> GetMowerBoardCollection(IEnumerable<IMowerNode> nodeList)
    {
        var tasks = nodeList.Select(node => GetMowerBoardOrDefault(node)).ToArray();
        await Task.WhenAll(tasks);
        return new MowerBoardCollection(tasks.Select(t => t.Result).Where(b => b != null));
    }

    private async Task<MowerBoard> GetMowerBoardOrDefault(IMowerNode node)
    {
        try
        {
            var componentInfo = new GenericNodeComponentInfo(node, SendHelper);
            var boardVersion = await componentInfo.GetBoardId(false);
            var serial = await componentInfo.GetSerialNumber(false);
            var productionTime = await componentInfo.GetProductionDate(false);
            if (boardVersion == null || serial == null || productionTime == null)
            {
                _logger.Warn("Failed to get board information for node: {NodeName}", node.Name);
                return null;
            }

            if (boardVersion.CompareTo(new Version(0, 0)) == 0 && serial == 0)
            {
                return null;
            }

            return new MowerBoard(boardVersion, serial.Value, productionTime.Value, node.Name, await componentInfo.GetUId());
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }

        return null;
    }
}
