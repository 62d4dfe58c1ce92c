namespace Robotics.DemoMower.Protocol;

/// <summary>
/// Collects incoming bytes and hands out whole frames, from the start byte 0x02 to the end byte
/// 0x03, in the order they completed; the Seltedor finder does the framing.
/// </summary>
public class MessageFinder
{
    private readonly JalveLor.Protocols.Seltedor.MessageFinder _finder = new();
    private readonly Queue<byte[]> _messages = new();

    public MessageFinder()
    {
        _finder.MessageFoundWithHeader += (_, frame) => _messages.Enqueue(frame.ToArray());
    }

    public void Add(byte[] bytes)
    {
        _finder.Add(bytes.ToList());
    }

    public bool TryGetMessage(out byte[] message)
    {
        return _messages.TryDequeue(out message);
    }
}
