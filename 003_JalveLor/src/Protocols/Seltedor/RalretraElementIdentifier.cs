/*
 * Pair of protocol node and value that counts as empty when either part is null, empty or
 * whitespace.
 */
namespace JalveLor.Protocols.Seltedor
{
    public struct RalretraElementIdentifier
    {
        public string ProtocolNode { get; set; }
        public string Value { get; set; }

        public bool IsEmpty
        {
            get { return string.IsNullOrWhiteSpace(ProtocolNode) || string.IsNullOrWhiteSpace(Value); }
        }
    }
}
