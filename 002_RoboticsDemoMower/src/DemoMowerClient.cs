/*
 * Gives a test one simulated serial connection to the parent mower. Bytes sent through
 * DemoMowerSerial go to the owning client's handler, which buffers them in a MessageFinder and
 * passes each complete message to DemoMower.HandleCompleteMessageAsync. The reply comes back as a
 * BytesReceived event. Disposing a client detaches it from the mower, so bytes that arrive later
 * throw.
 */
using Robotics.DemoMower.Protocol;
using JalveLor.Interfaces;

namespace Robotics.DemoMower;

public class DemoMowerClient : IDisposable
{
    private readonly DemoMowerSerial _serialIo;
    private DemoMower? _parentDemoMower;
    private readonly MessageFinder _messageFinder = new();
    internal DemoMowerClient(DemoMower parentDemoMower, string? id = null)
    {
        _parentDemoMower = parentDemoMower;
        _serialIo = new DemoMowerSerial(HandleIncomingBytesAsync);
        // Without an override, the id is "Client_" plus the first eight characters of a new GUID
        // in upper case, such as "Client_3F2A9C1B".
        id ??= $"Client_{Guid.NewGuid().ToString()[..8].ToUpper()}";
        Id = id;
    }

    public string Id { get; }

    public void Dispose()
    {
        _serialIo.Terminate();
        // CheckNotDisposed tests this field, so after it is cleared any incoming bytes throw
        // ObjectDisposedException.
        _parentDemoMower = null;
    }

    public DemoMowerSerial GetSerialIo()
    {
        return _serialIo;
    }

    private async Task HandleIncomingBytesAsync(byte[] partialMessage)
    {
        CheckNotDisposed();

        _messageFinder.Add(partialMessage);

        // A chunk may complete no message, one, or several. Each is awaited before the next, so
        // replies go out in the order the requests arrived.
        while (_messageFinder.TryGetMessage(out var message))
        {
            var response = await _parentDemoMower!.HandleCompleteMessageAsync(message);
            _serialIo.RespondToClient(response);
        }
    }

    private void CheckNotDisposed()
    {
        ObjectDisposedException.ThrowIf(_parentDemoMower == null, this);
    }
}

public class DemoMowerSerial : ISerialIO
{
    private readonly Func<byte[], Task> _sendHandler;
    internal DemoMowerSerial(Func<byte[], Task> sendHandler)
    {
        _sendHandler = sendHandler;
    }

    public event EventHandler<byte[]>? BytesReceived;
    public event EventHandler<byte[]>? BytesSent;
    public event EventHandler<string>? Connected;
    public event EventHandler<string>? ConnectionFailed;
    public event EventHandler<string>? Disconnected;

    public void Init(string portName = "")
    {
        // Nothing to do
    }

    public bool Open()
    {
        Connected?.Invoke(this, "Connected");
        return true;
    }

    public Task<bool> OpenAsync(CancellationToken cancel)
    {
        return Task.FromResult(Open());
    }

    public void Terminate()
    {
        Close();
    }

    public void Close()
    {
        Disconnected?.Invoke(this, "Disconnected");
    }

    public void Send(byte[] message)
    {
        SendAsync(message, CancellationToken.None);
    }

    public async Task SendAsync(byte[] message, CancellationToken cancel)
    {
        // The handler has already raised BytesReceived for any reply, so subscribers see the reply
        // before BytesSent for the same bytes.
        await _sendHandler(message);
        BytesSent?.Invoke(this, message);
    }

    internal void RespondToClient(byte[] bytes)
    {
        BytesReceived?.Invoke(this, bytes);
    }
}
