using System;
using JalveLor.RalretraParser;

namespace JalveLor.Interfaces
{
    /// <summary>
    /// A response decoded by a protocol into the pending request's element.
    /// </summary>
    public class ResponseOkArgs : EventArgs
    {
        public RalretraElement Element { get; set; }

        public byte[] RawMessage { get; set; }

        /// <summary>
        /// 0 when the protocol has no transactions.
        /// </summary>
        public int TransactionId { get; set; }
    }
}
