/*
 * Implements the COM port interface with no port behind it. The settings are plain auto-properties
 * that hold whatever is assigned, IsPortPresent accepts any name, enumeration returns an empty
 * dictionary, and no event is ever raised.
 */
#region

using System;
using System.Collections.Generic;
using JalveLor.Interfaces;

#endregion

namespace JalveLor.SerialComWrapper
{
    public class SocketTransceiverComPortMock : ISerialComPort
    {
        public event EventHandler<string> PortOpened;
        public event EventHandler<string> PortInUse;
        public event EventHandler<string> PortFailedToOpen;
        public event EventHandler<string> PortLost;
        public event EventHandler<string> SendFailed;
        public event EventHandler<string> SerialPortNameChanged;

        /// <summary>
        /// Has no setter or initializer, so it always reads false.
        /// </summary>
        public bool AutoDetectComPort { get; }

        public bool BreakState
        {
            get;
            set;
        }

        public int BaudRate
        {
            get;
            set;
        }

        public string Parity
        {
            get;
            set;
        }

        public string StopBits
        {
            get;
            set;
        }

        public int DataBits
        {
            get;
            set;
        }

        public bool IsPortPresent(string portName)
        {
            return true;
        }

        public Dictionary<string, string> EnumerateComPortsFullName()
        {
            return new Dictionary<string, string>();
        }
    }
}
