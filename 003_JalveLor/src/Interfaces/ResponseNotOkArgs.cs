using System;
using JalveLor.RalretraParser;

namespace JalveLor.Interfaces
{
    /// <summary>
    /// A response that tells the request failed, with the reason in Error.
    /// </summary>
    public class ResponseNotOkArgs : EventArgs
    {
        public RalretraElement Element { get; set; }

        public byte[] RawMessage { get; set; }

        public int TransactionId { get; set; }

        public string Error { get; set; }
    }
}
