/*
 * Contracts for firmware images built from memory records: IFirmwareInfo collects records and
 * holds a start and end address, while IMemoryStructure is one record's address and bytes.
 */
namespace JalveLor.HexReader
{
    internal enum RecordType { DataRecord = 0, Eof, ExtendedSegmentAddress, StartSegmentAddress, ExtendedLinearAddress, StartLinearAddress };
    public interface IFirmwareInfo
    {
        uint StartAddress { get; set; }
        uint EndAddress { get; set; }
        void Add(IMemoryStructure hex);
    }

    public interface IMemoryStructure
    {
        uint Address { get; set; }
        byte[] Data { get; set; }
        int DataLen { get; set; }
        IMemoryStructure Clone();
    }
}
