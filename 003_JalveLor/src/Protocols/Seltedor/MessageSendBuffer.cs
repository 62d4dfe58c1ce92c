/*
 * Mutable value type holding an outgoing packet's byte array, write position, and offsets of its
 * length, payload and header checksum.
 */
namespace JalveLor.Protocols.Seltedor
{
    public struct MessageSendBuffer
    {
        public byte[] Data { get; set; }
        public int Position { get; set; }
        public int LengthOffset { get; set; }
        public int PayloadOffset { get; set; }
        public int PayloadLength { get; set; }
        public int HeaderCrcOffset { get; set; }
        public int Ctrl { get; set; }
    }
}
