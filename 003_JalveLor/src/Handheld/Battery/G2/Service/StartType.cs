/*
 * The same control-code byte values, in the G2 battery service namespace.
 */
namespace JalveLor.Handheld.Battery.G2.Service
{
    public enum StartType { ENQ = 0x05, ACK = 0x06, BEL = 0x07, NACK = 0x15, CAN = 0x18, None = 0x19 }
}
