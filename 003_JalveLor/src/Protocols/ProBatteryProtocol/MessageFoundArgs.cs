/*
 * Carries one found message's payload bytes and its start type.
 */
using System.Collections.Generic;

namespace JalveLor.Protocols.ProBatteryProtocol
{
    public class MessageFoundArgs
    {
        public List<byte> Bytes { get; set; }
        public StartType StartType { get; set; }
    }
}
