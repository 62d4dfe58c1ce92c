using System;
using JalveLor.RalretraParser;

namespace JalveLor.Interfaces
{
    /// <summary>
    /// A request that got no response in time.
    /// </summary>
    public class ResponseTimedOutArgs : EventArgs
    {
        public ResponseTimedOutArgs(RalretraElement element)
        {
            Element = element;
        }

        public RalretraElement Element { get; }
    }
}
