using System;

namespace JalveLor.Interfaces
{
    // Text conveyed by socket server
    public interface ISocketServer
    {
        event EventHandler<IStateObject> BytesReceived;
        event EventHandler<string> ClientConnected;
        event EventHandler<string> ClientDisconnected;
        int Port { get; set; }
        bool Listening { get; }
        void StartListening(int port);
        /// <summary>
        /// Pass the WorkSocket from a received IStateObject so the reply reaches the client that
        /// sent the data.
        /// </summary>
        void Send(object workSocket, byte[] data);
        void Close();
    }

    /// <summary>
    /// Base interface for state objkects in the socket server
    /// </summary>
    public interface IStateObject
    {
        byte[] Bytes { get; set; }
        object WorkSocket { get; set; }

    }
}
