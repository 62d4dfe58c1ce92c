/*
 * Explicit key codes; digits use 0x30–0x39, the ASCII codes of '0'–'9', so (char)KeypadKey.Five is
 * '5'. Empty is -1 and no member has value 0, so default(KeypadKey) is an unnamed value; 0x4C and
 * 0x51–0x63 also have no member.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum KeypadKey
    {
        Empty = -1,

        Zero = 0x30,

        One = 0x31,

        Two = 0x32,

        Three = 0x33,

        Four = 0x34,

        Five = 0x35,

        Six = 0x36,

        Seven = 0x37,

        Eight = 0x38,

        Nine = 0x39,

        Start = 0x41,

        Left = 0x42,

        Up = 0x43,

        Right = 0x44,

        Down = 0x45,

        Menu = 0x46,

        Park = 0x47,

        Back = 0x48,

        Ok = 0x49,

        Mode = 0x4a,

        Power = 0x4b,

        Home = 0x4d,
        Timer = 0x4e,

        Special = 0x4F,

        Play = 0x50,
        
        Bluetooth = 0x64,
        
        Pairing = 0x65,
        
        SpotCut = 0x66,

        SecondaryArea = 0x67,

        ReleaseKeys = 0xFF,
    }
}
