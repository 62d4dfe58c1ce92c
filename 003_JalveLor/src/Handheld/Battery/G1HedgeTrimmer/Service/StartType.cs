/*
 * Named control-code byte values for the G1 hedge trimmer service, as an int-based enum.
 */
namespace JalveLor.Handheld.Battery.G1HedgeTrimmer.Service
{
    public enum StartType { ENQ = 0x05, ACK = 0x06, BEL = 0x07, NACK = 0x15, CAN = 0x18, None = 0x19 }
}
