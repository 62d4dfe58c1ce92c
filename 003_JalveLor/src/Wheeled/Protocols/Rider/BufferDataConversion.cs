/*
 * Copies slices of raw byte buffers, either as bytes or as a string that ends at the first zero
 * byte.
 */
using System.Collections.Generic;

namespace JalveLor.Wheeled.Protocols.Rider;

public static class BufferDataConversion
{
    public static byte[] GetByteArrayFromBuffer(byte[] buffer, int index, int size)
    {
        int sendSize = size;
        List<byte> byteArray = new();
        // A size of zero means read to the end, e.g. with length 10 and index 4 the result has 6
        // bytes.
        if (sendSize == 0)
        {
            sendSize = buffer.Length - index;
        }

        for (int i = index; i < (index + sendSize); i++)
        {
            byteArray.Add(buffer[i]);
        }

        return byteArray.ToArray();
    }

    public static string GetNullTerminatedStringFromBuffer(byte[] buffer, int index, int size)
    {
        int sendSize = size;
        string returnString = "";
        if (sendSize == 0)
        {
            sendSize = buffer.Length - index;
        }

        // Each byte becomes the char with the same code, so bytes 0x80 to 0xFF map to Latin-1
        // characters.
        for (int i = index; (i < (index + sendSize)) && (buffer[i] != 0); i++)
        {
            returnString += (char)buffer[i];
        }
        return returnString;
    }
}
