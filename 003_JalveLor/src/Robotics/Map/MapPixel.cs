/*
 * One non-zero map cell, with its position, layer and byte value.
 */
namespace JalveLor.Robotics.Map;

public class MapPixel
{
    public byte Value { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public int Z { get; set; }
    public MapLayerType Type { get; set; }
}
