namespace JalveLor.RalretraParser
{
    /// <summary>
    /// Lists the primitive wire types of the protocol.
    /// </summary>
    public enum RalretraSimpleType
    {
        Ascii,
        ByteArray,
        Bool,
        UInt8,
        UInt16,
        UInt32,
        UInt64,
        Int8,
        Int16,
        Int32,
        Int64,
        Bit,
        UnixTime,
        RoboticsVersion,
        UCS2,
        DateTime,
        Float,
        /// <summary>
        /// Used when a type name cannot be resolved, so a lookup does not throw.
        /// </summary>
        NotFound,
        /// <summary>
        /// Named by protocols that do not support it.
        /// </summary>
        BitArray
    }
}
