/*
 * Cuts a byte array into consecutive chunks of at most chunkSize bytes, keeping their order, so
 * only the last chunk can be shorter.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalveLor.NativeAttributes.Helpers;

public static class BytesUtility
{
    public static List<byte[]> SplitBytes(this byte[] data, int chunkSize)
    {
        int position = 0;
        var rawData = new List<byte>(data);

        var chunks = new List<byte[]>();

        // The do-while body always runs once, so an empty array yields one empty chunk; 10 bytes
        // with chunkSize 4 yield chunks of 4, 4 and 2 bytes.
        do
        {
            int dataLen = data.Length - position;
            int currLen = dataLen > chunkSize ? chunkSize : dataLen;
            chunks.Add(rawData.GetRange(position, currLen).ToArray());
            position += currLen;
        } while (position < data.Length);
        return chunks;
    }
}
