/*
 * Converts between strings and NUL-terminated UTF-16 little-endian bytes, the encoding that .NET
 * calls Unicode.
 */
using NLog;
using System.Text;

namespace JalveLor
{
    internal static class Ucs2Converter
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Embedded NUL characters are removed so that the single appended one is the only
        /// terminator; "abc" becomes 8 bytes, two per character plus two for the NUL.
        /// </summary>
        internal static byte[] StringToUCS2(string strMessage)
        {
            string strTmp = strMessage.Replace("\0", "");
            strTmp += '\0';
            return Encoding.Unicode.GetBytes(strTmp);
        }

        /// <summary>
        /// A length beyond the array is clamped to the array length before decoding. The decoded
        /// text is cut at its first NUL character, so any bytes after the terminator are dropped.
        /// </summary>
        internal static string ByteArrayToUCS2String(byte[] ba, int index, int length)
        {
            if (length > ba.Length)
            {
                _logger.Trace($"{nameof(ByteArrayToUCS2String)}: input length {length} too large, defaulting to byte array length: {ba.Length}");
                length = ba.Length;
            }

            string strRes = Encoding.Unicode.GetString(ba, index, length);
            int idx = strRes.IndexOf('\0');
            if (idx > -1)
            {
                strRes = strRes.Substring(0, idx);
            }
            return strRes;
        }
    }
}
