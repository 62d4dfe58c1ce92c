using System;
using System.IO;
using JalveLor.HexReader;

namespace JalveLor.FirmwareUpdate
{
    /// <summary>
    /// Reads Intel HEX (lines starting with ':') or Motorola S-records (lines starting with 'S')
    /// into an <see cref="IFirmwareInfo"/>: each data record is added as an <see cref="IMemoryStructure"/>
    /// and StartAddress/EndAddress span the lowest address to one past the highest data byte.
    /// </summary>
    public static class HexFileReader
    {
        public static void CreateFirmwareInfo(string file, IFirmwareInfo firmwareInfo)
        {
            CreateFirmwareInfoFromString(File.ReadAllText(file), firmwareInfo);
        }

        public static void CreateFirmwareInfoFromString(string data, IFirmwareInfo firmwareInfo)
        {
            uint start = uint.MaxValue;
            uint end = 0;
            uint baseAddress = 0;
            foreach (var rawLine in data.Split('\n'))
            {
                var line = rawLine.Trim();
                if (line.Length == 0)
                    continue;

                var record = line[0] == ':' ? ReadIntelRecord(line, ref baseAddress) : ReadSRecord(line);
                if (record == null)
                    continue;

                firmwareInfo.Add(record);
                start = Math.Min(start, record.Address);
                end = Math.Max(end, record.Address + (uint)record.DataLen);
            }

            if (start == uint.MaxValue)
                throw new FormatException("No data records in firmware file");
            firmwareInfo.StartAddress = start;
            firmwareInfo.EndAddress = end;
        }

        /// <summary>
        /// :LLAAAATT[data]CC, where the sum of all bytes including CC is 0 modulo 256.
        /// </summary>
        private static MemoryStructure ReadIntelRecord(string line, ref uint baseAddress)
        {
            var bytes = ToCheckedBytes(line, 1, 5, 0);

            var payload = new byte[bytes[0]];
            Array.Copy(bytes, 4, payload, 0, payload.Length);
            switch ((RecordType)bytes[3])
            {
                case RecordType.DataRecord:
                    return new MemoryStructure { Address = baseAddress + (uint)(bytes[1] << 8 | bytes[2]), Data = payload, DataLen = payload.Length };
                case RecordType.ExtendedSegmentAddress:
                    baseAddress = (uint)(payload[0] << 8 | payload[1]) << 4;
                    return null;
                case RecordType.ExtendedLinearAddress:
                    baseAddress = (uint)(payload[0] << 8 | payload[1]) << 16;
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// STCC[address][data]CC, where CC is the count of address, data and checksum bytes and the
        /// checksum is the complement of the low byte of the sum of count, address and data.
        /// S1, S2 and S3 hold data with 2, 3 and 4 address bytes; other types carry no data.
        /// </summary>
        private static MemoryStructure ReadSRecord(string line)
        {
            if (line.Length < 4 || line[0] != 'S')
                throw new FormatException($"Not a firmware record: {line}");
            var bytes = ToCheckedBytes(line, 2, 1, 0xFF);

            int addressLength = line[1] - '0';
            if (addressLength < 1 || addressLength > 3)
                return null;
            addressLength++;
            uint address = 0;
            for (int i = 0; i < addressLength; i++)
                address = address << 8 | bytes[1 + i];
            var payload = new byte[bytes.Length - 2 - addressLength];
            Array.Copy(bytes, 1 + addressLength, payload, 0, payload.Length);
            return new MemoryStructure { Address = address, Data = payload, DataLen = payload.Length };
        }

        /// <summary>
        /// The record's bytes after its start characters: there are as many as the first byte plus
        /// countOffset, and they sum to checksum modulo 256.
        /// </summary>
        private static byte[] ToCheckedBytes(string line, int offset, int countOffset, byte checksum)
        {
            if ((line.Length - offset) % 2 != 0)
                throw new FormatException($"Odd number of hex digits: {line}");
            var bytes = Convert.FromHexString(line.AsSpan(offset));
            if (bytes.Length < 2 || bytes.Length != bytes[0] + countOffset)
                throw new FormatException($"Bad record length: {line}");
            byte sum = 0;
            foreach (var b in bytes)
                sum += b;
            if (sum != checksum)
                throw new FormatException($"Bad record checksum: {line}");
            return bytes;
        }
    }
}
