/*
 * A test double for a serial port that never touches hardware. Send raises BytesSent and runs an
 * optional hook. When canned reply bytes are set, it then raises BytesReceived with them at once,
 * on the caller's thread. Tests can also push any input through SetResponse or fire Disconnected
 * on demand, and Open reports whatever IsOpen holds.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Interfaces;

namespace JalveLor.UnitTesting;

internal class AutoRespondSerialIo(byte[] automaticResponseBytes = null) : IOutLimitedSerialIO
{
    /// <summary>
    /// Setting this to false makes Open and OpenAsync report failure.
    /// </summary>
    public bool IsOpen { get; set; } = true;

    public event EventHandler<byte[]> BytesReceived;
    public event EventHandler<byte[]> BytesSent;
    public event EventHandler<string> Connected;
    public event EventHandler<string> ConnectionFailed;
    public event EventHandler<string> Disconnected;

    public Action PostSendAction { get; set; }
    public byte[] AutomaticResponseBytes { get; set; } = automaticResponseBytes;

    public int MaxOutstandingBytes => 200;

    public void Terminate()
    {
    }

    public void Close()
    {
    }

    public bool Open()
    {
        return IsOpen;
    }

    public void Init(string portName = "")
    {
    }

    public void Send(byte[] message)
    {
        BytesSent?.Invoke(this, message);
        // Runs after BytesSent and before the automatic reply, so a test that changes
        // AutomaticResponseBytes here changes the reply to this same send.
        PostSendAction?.Invoke();
        if (AutomaticResponseBytes != null)
            BytesReceived?.Invoke(this, AutomaticResponseBytes);
    }

    public void SetResponse(byte[] response)
    {
        BytesReceived?.Invoke(this, response);
    }

    public Task SendAsync(byte[] message, CancellationToken cancel)
    {
        Send(message);
        return Task.CompletedTask;
    }

    public Task<bool> OpenAsync(CancellationToken cancel)
    {
        return Task.FromResult(Open());
    }

    public void TriggerDisconnected()
    {
        Disconnected?.Invoke(this,"Triggered");
    }
}
