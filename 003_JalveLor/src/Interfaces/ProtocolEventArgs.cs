using System;
using JalveLor.Linking;
using JalveLor.RalretraParser;

namespace JalveLor.Interfaces
{
    /// <summary>
    /// An event (unsolicited message) decoded by a protocol.
    /// </summary>
    public class ProtocolEventArgs : EventArgs
    {
        public RalretraElement Element { get; set; }

        public bool IsBroadcastEvent { get; set; }

        /// <summary>
        /// The whole message as received.
        /// </summary>
        public byte[] Message { get; set; }

        public string MessageType { get; set; }

        public byte[] Payload { get; set; }

        /// <summary>
        /// The node that sent the event, null where the protocol has no nodes.
        /// </summary>
        public INode Node { get; set; }
    }
}
