/*
 * Names the three brands the program knows.
 */
namespace Robotics.ConsumerProgramming.Enums
{
    public enum Brand
    {
        Belbevex,
        DordeRen,
        Meltedor
    }
}
