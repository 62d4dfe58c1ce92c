using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G3;

/// <summary>
/// Subarea settings as MowerSettings reads them from DrivingSettings.GetSubareaSettings; the
/// garden shape arrives as a number (0 open, 1 normal, 2 complex), and a missing or other number
/// reads as Unknown.
/// </summary>
internal class SubAreaSettings
{
    public byte? GardenShapeId { get; set; }

    public GardenShape GardenShape => GardenShapeId switch
    {
        0 => GardenShape.Open,
        1 => GardenShape.Normal,
        2 => GardenShape.Complex,
        _ => GardenShape.Unknown
    };

    public byte LocalIntCutLevel { get; set; }

    public byte LocalIntCutEnable { get; set; }

    public ushort CutCurrentIntTime { get; set; }

    public ushort MaxConfigWheelSpeed { get; set; }
}
