using System.Collections.Generic;

namespace JalveLor.Protocols.Seltedor
{
    /// <summary>
    /// Decodes a response payload: message type, length and result code.
    /// </summary>
    public class ResponsePayload
    {
        public int MessageType { get; set; }
        public int Length { get; set; }
        public ResultCodes Result { get; set; }

        /// <summary>
        /// A high first byte makes the type two bytes wide, high bit kept: 0x81,0x02 gives 0x8102.
        /// </summary>
        public static int GetMessageType(List<byte> payload)
        {
            return (payload[0] & 0x80) == 0x80
                ? (payload[0] * 256) + payload[1]
                : payload[0];
        }

        /// <summary>
        /// Needs at least two bytes, three with a wide type. Returns the bytes after the result
        /// code; the input list is left unchanged.
        /// </summary>
        public List<byte> GetData(List<byte> payload)
        {
            List<byte> tempPayload = new List<byte>(payload);
            PopulateFromPayload(payload);
            
            // Payload always starts with last length byte and two message type bytes
            // Zero length byte indicates that there's no parameters
            // Getters return a single result code, first payload byte for zero length payloads
            // Setters return result code and zero length value
            int resultOffset = (payload[0] & 0x80) == 0x80 ? 3 : 2;
            // A zero length means no result byte, so the result is Empty and stripping starts
            // after the length byte.
            if (Length == 0)
            {
                resultOffset--;
                Result = ResultCodes.Empty;
            }
            else
            {
                Result = (ResultCodes) payload[resultOffset];
            }

            // Drops type, length and result: three bytes for a narrow type, four for a wide one.
            tempPayload.RemoveRange(0, resultOffset + 1);
            return tempPayload;
        }

        private void PopulateFromPayload(List<byte> payload)
        {
            if ((payload[0] & 0x80) == 0x80)
            {
                // Takes off the marker bit: 0x81,0x02 gives 0x0102.
                MessageType = ((payload[0] * 256) + payload[1]) - 32768;
                Length = payload[2];
                return;
            }
            
            Length = payload[1];
            MessageType = payload[0];
        }
    }
}
