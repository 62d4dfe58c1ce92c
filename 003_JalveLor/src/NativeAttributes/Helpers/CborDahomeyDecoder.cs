/*
 * Encodes any object to CBOR bytes with Dahomey.Cbor, copying the writer's written span into a new
 * array before the writer is disposed.
 */
using System.Linq;
using Dahomey.Cbor;
using Dahomey.Cbor.Util;

namespace JalveLor.NativeAttributes.Helpers;

internal static class CborDahomeyDecoder
{
    public static byte[] Serialize<T>(T obj)
    {
        using var writer = new ByteBufferWriter();
        Cbor.Serialize(obj, writer);
        return writer.WrittenSpan.ToArray();
    }
}
