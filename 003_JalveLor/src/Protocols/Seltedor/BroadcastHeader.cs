namespace JalveLor.Protocols.Seltedor
{
    /// <summary>
    /// The channel id field of a broadcast frame (packet type 0xFC), split into its parts.
    /// </summary>
    public struct BroadcastHeader
    {
        public ushort MessageFamily { get; set; }
        public byte SenderId { get; set; }
        public byte BroadcastChannel { get; set; }
    }
}
