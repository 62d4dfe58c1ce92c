/*
 * Adapts a plain Stream to ISerialIO. The open, close and initialise calls do nothing and always
 * succeed. Send writes the message, raises BytesSent and then makes one bounded read of the reply,
 * which is raised as BytesReceived. Read errors, including timeouts, are logged and do not reach
 * the caller. Disposing closes the stream unless the caller asked to keep it open.
 */
using JalveLor.Interfaces;
using NLog;

namespace Robotics.DemoMower.Sockets;

internal class SyncReadSerialIO : ISerialIO, IDisposable
{
    private readonly Stream _stream;
    private readonly bool _keepStreamOpen;
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    public SyncReadSerialIO(Stream stream, int readTimeout = 500, bool keepStreamOpen = false)
    {
        _stream = stream;
        // Limits how long the read after each Send can block, so a silent peer delays Send by at
        // most this many milliseconds. The default is 500. Setting it throws on streams that do
        // not support timeouts.
        _stream.ReadTimeout = readTimeout;

        _keepStreamOpen = keepStreamOpen;
    }
    
    // ReSharper disable once EventNeverSubscribedTo.Global
    public event EventHandler<byte[]>? BytesReceived;
    public event EventHandler<byte[]>? BytesSent;
    public event EventHandler<string>? Connected;
    public event EventHandler<string>? ConnectionFailed;
    public event EventHandler<string>? Disconnected;

    public void Terminate()
    {
        // ignore
    }

    public void Close()
    {
        // ignore
    }

    public bool Open()
    {
        return true;
    }

    public Task<bool> OpenAsync(CancellationToken cancel)
    {
        return Task.FromResult(Open());
    }

    public void Init(string portName = "")
    {
        // ignore
    }

    public void Send(byte[] message)
    {
        _stream.Write(message, 0, message.Length);
        BytesSent?.Invoke(this, message);
        // TryReadResponseAsync contains no await, so it runs to completion here. Subscribers
        // therefore get BytesReceived before Send returns.
        _ = TryReadResponseAsync();
    }

    public Task SendAsync(byte[] message, CancellationToken cancel)
    {
        Send(message);
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        if (!_keepStreamOpen)
        {
            _stream.Close();
        }
    }

    private async Task TryReadResponseAsync()
    {
        try
        {
            var buffer = new byte[1024];
            // Only one Read is made per Send, so at most 1024 bytes of the reply are delivered.
            // Anything more stays in the stream.
            var read = _stream.Read(buffer, 0, buffer.Length);
            if (read > 0)
            {
                // Copies just the bytes that were read, so subscribers get an array of exactly the
                // reply's length.
                var response = new byte[read];
                Array.Copy(buffer, response, read);

                BytesReceived?.Invoke(this, response);
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error reading response");
        }
    }
}
