/*
 * Transport header fields with a virtual size in bytes: 4 for the plain header, 12 when two
 * connection ids are added, and 0 for the variant that stands for no header.
 */
namespace JalveLor.Protocols.Seltedor
{
    public class TransportHeader
    {
        public byte ProtocolId { get; set; }
        public byte TransactionId { get; set; }
        public bool Encrypted { get; set; }

        public virtual int HeaderSize()
        {
            return 4;
        }
    }

    public class TransportHeaderWithConnectionId : TransportHeader
    {
        public uint ConnectionId1 { get; set; }
        public uint ConnectionId2 { get; set; }

        public override int HeaderSize()
        {
            return 12;
        }
    }

    public class NoTransportHeader : TransportHeader
    {
        public override int HeaderSize()
        {
            return 0;
        }
    }
}
