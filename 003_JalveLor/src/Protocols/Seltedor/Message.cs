/*
 * Plain container for one decoded message: its transport header, raw payload bytes, parsed
 * response payload and result code.
 */
using System.Collections.Generic;

namespace JalveLor.Protocols.Seltedor
{
    public class Message
    {
        public TransportHeader TransportHeader { get; set; }
        public List<byte> Payload { get; set; }
        public ResponsePayload ResponsePayload { get; set; }
        public ResultCodes Result { get; set; }
    }
}
