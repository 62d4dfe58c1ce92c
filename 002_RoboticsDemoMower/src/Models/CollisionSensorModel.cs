namespace Robotics.DemoMower.Models;

/// <summary>
/// One collision sensor; on the main board it is found by Index (the request's portId).
/// </summary>
public class CollisionSensorModel
{
    public byte Index { get; set; }
    public bool IsActive { get; set; }
    public bool IsCalibrated { get; set; }
    public bool IsCalibrating { get; set; }
}
