namespace JalveLor.Protocols.HacsProtocol
{
    /// <summary>
    /// Encapsulates protocol-level constants so that other parts of the codebase reference the same string values.
    /// </summary>
    internal static class HacsSharedConstants
    {
        /// <summary>
        /// The name used by the HACS protocol.
        /// </summary>
        internal const string ProtocolName = "Hacs";
    }
}
