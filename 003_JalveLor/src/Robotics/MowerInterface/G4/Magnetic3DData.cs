/*
 * Groups three nullable 16-bit values, Bx, By and Bz, in a mutable struct.
 */
namespace JalveLor.Robotics.MowerInterface.G4
{
    public struct Magnetic3DData
    {
        public short? Bx { get; set; }
        public short? By { get; set; }
        public short? Bz { get; set; }
    }
}
