// Stands in for Dahomey.Cbor.Util.ByteBufferWriter of the Dahomey.Cbor package (not served by the
// registry): only the members this solution calls.
using System;
using System.Buffers;

namespace Dahomey.Cbor.Util;

public sealed class ByteBufferWriter : IBufferWriter<byte>, IDisposable
{
    private readonly ArrayBufferWriter<byte> _buffer = new();

    public ReadOnlySpan<byte> WrittenSpan => _buffer.WrittenSpan;

    public void Advance(int count) => _buffer.Advance(count);

    public Memory<byte> GetMemory(int sizeHint = 0) => _buffer.GetMemory(sizeHint);

    public Span<byte> GetSpan(int sizeHint = 0) => _buffer.GetSpan(sizeHint);

    public void Dispose()
    {
    }
}
