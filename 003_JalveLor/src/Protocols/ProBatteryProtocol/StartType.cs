namespace JalveLor.Protocols.ProBatteryProtocol
{
    public enum StartType
    {
        /// <summary>
        /// Values are the ASCII control-code bytes.
        /// </summary>
        ENQ = 0x05,
        ACK = 0x06,
        BEL = 0x07,
        NACK = 0x15,
        CAN = 0x18,
        /// <summary>
        /// None is 0x19, placed just past the control codes used here.
        /// </summary>
        None = 0x19,
        DLE = 0x10,
        /// <summary>
        /// A frame opens with one of these before its STX; alone, the byte is the reply itself
        /// (SearchState starts on them, ProBattery answers ENQ, ACK and DLE), so they share those codes.
        /// </summary>
        Command = ENQ,
        Response = ACK,
        Event = DLE,
    }
}
