/*
 * Byte constants for extended protocol variants; values aren't contiguous: 0x80 and 0x81, then
 * 0xFD and 0xFE.
 */
namespace JalveLor.Protocols.Seltedor
{
    public static class Definitions
    {
        public const byte ExtendedRoboticsProtocolWithConnectionId = 0x80;
        public const byte ExtendedRoboticsProtocolWithTransactionId = 0x81;
        public const byte ExtendedRoboticsProtocolPskEncrypted = 0xFE;
        public const byte ExtendedRoboticsProtocolWithLinkManager = 0xFD;
    }
}
