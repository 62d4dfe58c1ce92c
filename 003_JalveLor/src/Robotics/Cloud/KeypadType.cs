/*
 * Keypad variants with None as 0; some members name two keypads at once, such as P15AndP2.
 */
namespace JalveLor.Robotics.Cloud
{
    public enum KeypadType
    {
        None,
        P0Belbevex,
        P0DordeRen,
        P0Landelio,
        P1,
        P15AndP2,
        P12,
        P05,
        P3AndP22,
        P005H,
        P14Basic,
        P14Premium,
        P005BelbevexAllCut
    }
}
