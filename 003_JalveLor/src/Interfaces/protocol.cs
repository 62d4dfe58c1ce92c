using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Interfaces
{
    /// <summary>
    /// Converts between RalretraElement and wire bytes for one protocol. Incoming bytes arrive through
    /// Add together with the request still pending.
    /// </summary>
    public interface IProtocol
    {
        event EventHandler<ResponseOkArgs> HandleResponse;
        event EventHandler<ResponseNotOkArgs> HandleResponseNotOk;
        event EventHandler<ProtocolEventArgs> HandleEvent;
        event EventHandler<ProtocolLogEventArgs> HandleLogEvent;
        event EventHandler<Dictionary<string, object>> HandleCustomSettings;
        event EventHandler<string> SendMessageRequested;
        string Name();
        void Reset();
        string RalretraStatusMessage();
        Task<List<string>> InitAsync(IAlleZo device, Dictionary<string, string> ralretraHeaderProtocol, CancellationToken cancel);
        /// <summary>
        /// The transactionId output lets the reply be paired with this element later.
        /// </summary>
        byte[] RalretraElementToByteArray(RalretraElement ralretraElement, out int transactionId);
        void ByteArrayToRalretraElement(RalretraElement ralretraElement, byte[] payload);
        void Add(byte[] data, RalretraElement pendingRequest);
        bool DoRalretraElementMatchEvent(RalretraElement element, string eventId);
        /// <summary>
        /// Registers a lookup from a transaction id to its pending element.
        /// </summary>
        void ElementFromTransactionId(Func<int, RalretraElement> callback);
        void DeviceDisconnected();
        /// <summary>
        /// Calls come in pairs around an update. Every FirmwareUpdateWillBegin should be followed
        /// by FirmwareUpdateDidEnd, including when the update fails.
        /// </summary>
        void FirmwareUpdateWillBegin();
        void FirmwareUpdateDidEnd();
    }

    // Extended interface for async communication support
    internal interface IAsyncProtocol : IProtocol
    {
        bool IsAsyncEnabled { get; }
        void Add(byte[] data);
        string GetRalretraElementId(RalretraElement element);
    }

    public interface ISerialIO
    {
        event EventHandler<byte[]> BytesReceived;
        event EventHandler<byte[]> BytesSent;
        event EventHandler<string> Connected; //port name is included
        event EventHandler<string> ConnectionFailed;
        event EventHandler<string> Disconnected;
        void Terminate();
        void Close();
        bool Open();
        void Init(string portName = "");
        void Send(byte[] message);
        Task SendAsync(byte[] message, CancellationToken cancel);
        Task<bool> OpenAsync(CancellationToken cancel);  // Async version of Open
    }

    /// <summary>
    /// A serial link with a cap, MaxOutstandingBytes, on how many outgoing bytes may be
    /// outstanding.
    /// </summary>
    public interface IOutLimitedSerialIO : ISerialIO
    {
        int MaxOutstandingBytes { get; }
    }

    /// <summary>
    /// Members and order match ElementType, so the numeric values line up one to one.
    /// </summary>
    public enum ProtocolLogType
    {
        Info,
        Warn,
        Error, 
        Debug,
        Trace
    }

    public interface ISerialComPort
    {
        event EventHandler<string> PortInUse;
        event EventHandler<string> PortFailedToOpen;
        event EventHandler<string> PortLost;
        event EventHandler<string> SendFailed;
        event EventHandler<string> SerialPortNameChanged;
        bool AutoDetectComPort { get; }
        bool BreakState { get; set; }
        int BaudRate { get; set; }
        string Parity { get; set; }
        string StopBits { get; set; }
        int DataBits { get; set; }

        /// <summary>
        /// Checks if a serial port is available to open
        /// </summary>
        /// <param name="portName">Serial port name</param>
        /// <returns>True if the port is found and seems to be available</returns>
        bool IsPortPresent(string portName);
    }
}
