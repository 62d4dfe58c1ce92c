using System;
using JalveLor.RalretraParser;

namespace JalveLor.AlleZo
{
    /// <summary>An extensible class for decoding generic RALRETRA response data received
    /// from the MCU and making it available to client software.</summary>
    public class RalretraResponseEventArgs : EventArgs
    {
        /// <summary>
        /// Accept starts true; handlers can set it false to reject the response.
        /// </summary>
        public RalretraResponseEventArgs (RalretraElement element, string message, bool timedOut)
        {
            Element = element;
            Message = message;
            TimedOut = timedOut;
            Accept = true;
        }

        public RalretraElement Element { get; }

        public bool Accept { get; set; }

        public string Message { get; }

        public bool TimedOut { get; }
    }
}
