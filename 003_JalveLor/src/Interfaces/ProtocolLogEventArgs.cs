using System;

namespace JalveLor.Interfaces
{
    /// <summary>
    /// A log line sent by the device.
    /// </summary>
    public class ProtocolLogEventArgs : EventArgs
    {
        public DateTime TimeStamp { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// The source file (or module) on the device that logged the line.
        /// </summary>
        public string Source { get; set; }

        public int Line { get; set; }

        public ProtocolLogType Type { get; set; }
    }
}
