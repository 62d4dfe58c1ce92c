/*
 * Coordinate pair that stores its integer constructor arguments as doubles.
 */
namespace JalveLor.Robotics.Map;

public struct MapPoint(int x, int y)
{
    public double X { get; set; } = x;
    public double Y { get; set; } = y;
}
