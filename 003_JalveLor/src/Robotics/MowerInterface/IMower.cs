using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalveLor.Robotics.Enumerations;
using JalveLor.Robotics.Models;
using JalveLor.Robotics.MowerInterface.G4;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     Conatins shortcuts and convenience accessors to this mower
/// </summary>
public interface IMower
{
    /// <summary>
    ///     Defines the Seltedor Generation of the Mower
    /// </summary>
    public Generation Generation { get; }

    /// <summary>
    ///     The mower information.
    /// </summary>
    public IMowerInfo MowerInfo { get; set; }

    /// <summary>
    ///     The mower status.
    /// </summary>
    public IMowerStatus MowerStatus { get; set; }

    /// <summary>
    ///     The Battery (A).
    /// </summary>
    public IBattery BatteryA { get; set; }

    /// <summary>
    ///     The Battery (B).
    /// </summary>
    public IBattery BatteryB { get; set; }

    /// <summary>
    ///     The Headlights.
    /// </summary>
    public IHeadlights Headlights { get; set; }

    /// <summary>
    ///     Accessor to the Sound unit of the mower
    /// </summary>
    public ISoundUnit SoundUnit { get; set; }

    /// <summary>
    ///     Accessor to Collision detector A.
    /// </summary>
    public ICollisionSensor CollisionSensorA { get; set; }

    /// <summary>
    ///     Accessor to Collision detector B.
    /// </summary>
    public ICollisionSensor CollisionSensorB { get; set; }

    /// <summary>
    ///     Accessor to Collision detector C.
    /// </summary>
    public ICollisionSensor CollisionSensorC { get; set; }

    /// <summary>
    ///     Accessor to Collision detector D.
    /// </summary>
    public ICollisionSensor CollisionSensorD { get; set; }

    /// <summary>
    ///     The cutting height motor.
    /// </summary>
    public ICuttingHeightMotor CuttingHeightMotor { get; set; }

    /// <summary>
    ///     The cutting disk motor A
    /// </summary>
    public ICuttingDiskMotor CuttingDiskMotorA { get; set; }

    /// <summary>
    ///     The cutting disk motor B
    /// </summary>
    public ICuttingDiskMotor CuttingDiskMotorB { get; set; }

    /// <summary>
    ///     The cutting disk motor C
    /// </summary>
    public ICuttingDiskMotor CuttingDiskMotorC { get; set; }


    /// <summary>
    ///     The left wheel motor
    /// </summary>
    public IWheelMotor WheelMotorA { get; set; }

    /// <summary>
    ///     The Stopbutton
    /// </summary>
    public IStopButton StopButton { get; set; }

    /// <summary>
    ///     Accessor to the Security interface
    /// </summary>
    public ISecurity Security { get; set; }

    /// <summary>
    ///     Accessor to lift sensor A.
    /// </summary>
    public ILiftSensor LiftSensorA { get; set; }

    /// <summary>
    ///     Accessor to lift sensor B.
    /// </summary>
    public ILiftSensor LiftSensorB { get; set; }

    /// <summary>
    ///     Accessor to lift sensor C.
    /// </summary>
    public ILiftSensor LiftSensorC { get; set; }

    /// <summary>
    ///     Accessor to lift sensor D.
    /// </summary>
    public ILiftSensor LiftSensorD { get; set; }

    /// <summary>
    ///     Accessor to loop sensor A.
    /// </summary>
    public ILoopSensor LoopSensorA { get; set; }

    /// <summary>
    ///     Accessor to loop sensor B.
    /// </summary>
    public ILoopSensor LoopSensorB { get; set; }

    /// <summary>
    ///     Accessor to loop sensor C.
    /// </summary>
    public ILoopSensor LoopSensorC { get; set; }

    /// <summary>
    ///     Accessor to loop sensor D.
    /// </summary>
    public ILoopSensor LoopSensorD { get; set; }

    /// <summary>
    ///     Accessor to loop sensor E.
    /// </summary>
    public ILoopSensor LoopSensorE { get; set; }

    /// <summary>
    ///     Accessor to loop sensor F.
    /// </summary>
    public ILoopSensor LoopSensorF { get; set; }

    /// <summary>
    ///     Accessor to tilt sensor A.
    /// </summary>
    public ITiltSensor TiltSensorA { get; set; }

    /// <summary>
    ///     Accessor to tilt sensor B.
    /// </summary>
    public ITiltSensor TiltSensorB { get; set; }

    /// <summary>
    ///     Ultrasonic sensor
    /// </summary>
    public IUltrasonicSensor UltrasonicSensor { get; set; }

    /// <summary>
    ///     Accessor to the Comboard interface
    /// </summary>
    public IComBoard ComBoard { get; set; }

    /// <summary>
    ///     Accessor to the GPS interface
    /// </summary>
    public IGPS Gps { get; set; }

    /// <summary>
    ///     The Mower Keypad if it exists, null if there is no keypad
    /// </summary>
    public IKeypad Keypad { get; set; }

    /// <summary>
    ///     Accessor to the mower display
    /// </summary>
    public IDisplay Display { get; set; }

    /// <summary>
    ///     Accessor to the mower settings
    /// </summary>
    public IMowerSettings Settings { get; set; }

    /// <summary>
    ///     Accessor to the Bluetooth interface
    /// </summary>
    public IBlueTooth BlueTooth { get; set; }

    /// <summary>
    ///     Accessor to the Wi-Fi/Bluetooth LE interface
    /// </summary>
    public IWifiBle WifiBle { get; set; }

    /// <summary>
    ///     Frost sensor
    /// </summary>
    public IFrostSensor FrostSensor { get; set; }

    /// <summary>
    ///     The mower cutting deck
    /// </summary>
    public ICuttingDeck CuttingDeck { get; set; }

    /// <summary>
    ///     The mower charging system
    /// </summary>
    public IChargingSystem ChargingSystem { get; set; }

    /// <summary>
    ///     Toplights, currently only exist on dual LED mowers
    /// </summary>
    public IToplights Toplights { get; set; }

    /// <summary>
    ///     Method that is called when an event is received. Both this method and the ISignalReceiver, will be called should
    ///     an Event be received
    /// </summary>
    /// <param name="family">The object identifier for the event</param>
    /// <param name="command">The event that was received</param>
    /// <param name="e">
    ///     Any data that the event contained, note that this response object will already have undergone formatting, so that
    ///     every CamelCase property not otherwise spelled out in comments are added to the base object.
    /// </param>
    public void HandleEvent(string family, string command, IResponse e = null);

    /// <summary>
    ///     Gets the the CPMS part information for a specific Node
    /// </summary>
    [Obsolete("Use MowerInfo.GetPartDataForNodeAsync instead")]
    public Task<Cpms.Part> GetPartDataForNodeAsync(IMowerNode mowerNode);

    /// <summary>
    ///     Returns a list with the mower's cutting disk motors corresponding to its cuttingDiskMotorsGroupType .
    ///     If cuttingDiskMotorsGroupType is 0 (being undefined), each cutting disk motor object will be added to the list,
    ///     if it exists.
    /// </summary>
    /// <returns>A list of cutting disk motors for a group type.</returns>
    public IReadOnlyList<ICuttingDiskMotor> GetCuttingDiskMotorsForGroup();

    /// <summary>
    ///     Gets the mower board collection.
    /// </summary>
    /// <param name="nodeList">The node list.</param>
    /// <returns>Task<MowerBoardCollection>.</returns>
    public Task<MowerBoardCollection> GetMowerBoardCollection(IEnumerable<IMowerNode> nodeList);
}
