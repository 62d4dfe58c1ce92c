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
    }
}
