using JalveLor.RalretraParser;
namespace JalveLor.HexReader
{
    /// <summary>
    /// One data record of a HEX or S-record file: its absolute address and its bytes.
    /// </summary>
    public class MemoryStructure : IMemoryStructure
    {
        public uint Address { get; set; }
        public byte[] Data { get; set; }
        public int DataLen { get; set; }

        public IMemoryStructure Clone()
        {
            return new MemoryStructure { Address = Address, Data = (byte[])Data.Clone(), DataLen = DataLen };
        }
    }
}
