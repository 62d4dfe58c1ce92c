/*
 * Implements the serial port interfaces with no hardware behind them. Open and OpenAsync always
 * report success, every port name counts as present, and Close, Init and Terminate do nothing.
 * Send and SendAsync only raise BytesSent with the same array. SetResponse raises BytesReceived,
 * so a test can inject incoming bytes. All handlers run synchronously on the calling thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Interfaces;

namespace JalveLor.SerialComWrapper
{
    public class MockSerialIo : ISerialIO, ISerialComPort
    {
        /// <summary>
        /// The getter always returns true and there is no setter.
        /// </summary>
        public bool AutoDetectComPort { get; } = true;

        public event EventHandler<string> Disconnected;
        public event EventHandler<byte[]> BytesReceived;
        public event EventHandler<byte[]> BytesSent;
        public event EventHandler<string> Connected;
        public event EventHandler<string> ConnectionFailed;
        public event EventHandler<string> PortInUse;
        public event EventHandler<string> PortFailedToOpen;
        public event EventHandler<string> PortLost;
        public event EventHandler<string> SendFailed;
        public event EventHandler<string> SerialPortNameChanged;
        public string Id { get; set; }
        public bool BreakState { get; set; }
        public int BaudRate { get; set; }
        public string Parity { get; set; }
        public string StopBits { get; set; }
        public int DataBits { get; set; }

        public bool IsPortPresent(string portName)
        {
            return true;
        }

        /// <summary>
        /// Returns an already completed task wrapping Open's result, so the token is never checked.
        /// </summary>
        public Task<bool> OpenAsync(CancellationToken cancel)
        {
            return Task.FromResult(Open());
        }

        public void Terminate()
        {
            
        }

        public void Close()
        {
            ;
        }

        public bool Open()
        {
            return true;
        }

        public void Init(string portName = "")
        {
            ;
        }

        public void Send(byte[] message)
        {
            OnBytesSent(message);
        }

        /// <summary>
        /// BytesSent is raised before the already completed task is returned, so handlers have
        /// finished by the time the caller awaits.
        /// </summary>
        public Task SendAsync(byte[] message, CancellationToken cancel)
        {
            
            OnBytesSent(message);
            return Task.FromResult(false);
        }

        /// <summary>
        /// Delivers the given bytes to BytesReceived subscribers as if the port had received them.
        /// </summary>
        public void SetResponse(byte[] response)
        {
            OnBytesReceived(response);
        }

        /// <summary>
        /// These raisers are virtual so a subclass can raise or intercept the events; with no
        /// subscribers they do nothing.
        /// </summary>
        protected virtual void OnConnectionFailed(string e)
        {
            ConnectionFailed?.Invoke(this, e);
        }

        protected virtual void OnConnected(string e)
        {
            Connected?.Invoke(this, e);
        }

        protected virtual void OnBytesSent(byte[] e)
        {
            BytesSent?.Invoke(this, e);
        }

        protected virtual void OnBytesReceived(byte[] e)
        {
            BytesReceived?.Invoke(this, e);
        }
    }
}
