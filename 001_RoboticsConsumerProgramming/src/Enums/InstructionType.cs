/*
 * Picks an instruction sequence; its name becomes a segment of the instructions route.
 */
namespace Robotics.ConsumerProgramming.Enums
{
    public enum InstructionType
    {
        Connection,
        Disconnect
    }
}
