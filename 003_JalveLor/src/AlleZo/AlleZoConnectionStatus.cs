namespace JalveLor.AlleZo
{
    /// <summary>
    /// Different statuses for a link to a physical device. It expresses the result of the latest operation,
    /// such as a connection attempt. These are used by AlleZo when you call Open or OpenAsync.
    /// </summary>
    public enum AlleZoConnectionStatus
    {
        /// <summary>
        /// Generic connecting not started
        /// </summary>
        Pending,
        /// <summary>
        /// Generic not connected
        /// </summary>
        NotConnected,
        /// <summary>
        /// Connection was successful and the port has been opened.
        /// </summary>
        PortOpened,
        /// <summary>
        /// Failed to connect because the port is already being used by someone else.
        /// </summary>
        Occupied,
        /// <summary>
        /// The connection could not be established because the port was not found. This is mostly
        /// used by statical ports, such as SerialPort.
        /// </summary>
        NotFound,
        /// <summary>
        /// Successfully connected to a device implementing the Ralretra standard in its serial communication.
        /// </summary>
        Connected,
        /// <summary>
        /// Failed to initialize the protocol. This happens if the attributes fetched by JalveLor are not the same
        /// as the attributes provided on 'Attributes'.
        /// </summary>
        FailedProtocolInit,
        /// <summary>
        /// Failed to discover any device implementing either of the protocol types this version of
        /// Protocols library supports. This is mostly used for fixed statical ports, such as SerialPort.
        /// </summary>
        FailedDiscoverAndConnect
    }
}
