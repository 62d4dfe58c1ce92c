namespace JalveLor.RalretraServer {
    /// <summary>
    /// Classifies an incoming server command so that it can be dispatched.
    /// </summary>
    internal enum CommandState {
        /// <summary>
        /// Covers legacy, internal and Ralretra commands, and a node command that takes a native path.
        /// </summary>
        LegacyCommand,
        InternalCommand,
        RalretraCommand,
        NodeWithNative
    }
}
