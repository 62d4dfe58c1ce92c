/*
 * Builds the firmware image from hex records and cuts it into fixed-size blocks addressed from
 * StartAddress. The blocks are filled in steps, with every write going through WriteDataToBlock at
 * an offset relative to StartAddress: SplitIntoBlocks copies the records in, PatchMemory writes
 * address fields, FillEmptySpace widens the blocks, CalculateChecksum sums them, and PatchCheckSum
 * appends the checksum.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JalveLor.HexReader;

namespace JalveLor.FirmwareUpdate
{
    public class FirmwareInfo : IFirmwareInfo
    {
        private readonly List<IMemoryStructure> _hexData = new List<IMemoryStructure>();
        private readonly List<FirmwareBlock> _firmwareBlocks = new List<FirmwareBlock>();

        public uint Size
        {
            get => EndAddress - StartAddress;
        }

        public uint Checksum { get; private set; }

        public uint StartAddress { get; set; }

        public uint EndAddress { get; set; }

        /// <summary>
        /// The image plus the four checksum bytes that PatchCheckSum writes after it.
        /// </summary>
        public uint SoftwareImageSize => Size + 4;

        /// <summary>
        /// Equals Size, which is an offset from StartAddress rather than an absolute address.
        /// </summary>
        public uint FirstAddressAfterEnd => Size;

        public IEnumerable<FirmwareBlock> Blocks
        {
            get 
            { 
                return _firmwareBlocks;
            }
        }

        public void Add(IMemoryStructure hex)
        {
            var hexCopy = hex.Clone();
            _hexData.Add(hexCopy);
        }

        public void SplitIntoBlocks(uint firmwareBlockSize)
        {
            // For example, a 1000-byte image with 240-byte blocks gives ceil(4.17) = 5 blocks at
            // offsets 0, 240, 480, 720 and 960. Each record must fall inside the image and be at
            // most one block long, because WriteDataToBlock spans no more than two blocks.
            uint blocks = (uint)Math.Ceiling((EndAddress - StartAddress) / (double)firmwareBlockSize);
            for (uint i = 0; i < blocks; i++)
            {
                _firmwareBlocks.Add(new FirmwareBlock(firmwareBlockSize) { Address = i * firmwareBlockSize + StartAddress });
            }

            foreach (var hex in _hexData)
            {
                uint start = hex.Address - StartAddress;
                WriteDataToBlock(firmwareBlockSize, start, hex.DataLen, hex.Data);
            }
        }

        public void PatchMemory(uint firmwareBlockSize)
        {
            // Writes StartAddress, EndAddress - 1 and EndAddress in machine byte order at image
            // offsets 772, 776 and 780, so the blocks must already cover these offsets.
            WriteDataToBlock(firmwareBlockSize, 772u, 4, BitConverter.GetBytes(this.StartAddress));
            WriteDataToBlock(firmwareBlockSize, 776u, 4, BitConverter.GetBytes(this.EndAddress - 1U));
            WriteDataToBlock(firmwareBlockSize, 780u, 4, BitConverter.GetBytes(this.EndAddress));
        }

        public void PatchCheckSum(uint firmwareBlockSize)
        {
            uint index = this.EndAddress - this.StartAddress;
            int dataLength = 4;
            // Adds a block when the checksum would run past the existing ones. A 958-byte image
            // has 4 blocks and 962 / 240 = 4.008, so a fifth block is added and the checksum
            // splits into 2 bytes in each block.
            if (((int)index + dataLength) / (double)firmwareBlockSize >= (double)this._firmwareBlocks.Count)
            {
                int count = this._firmwareBlocks.Count;
                this._firmwareBlocks.Add(new FirmwareBlock(firmwareBlockSize)
                {
                    Address = (uint)count * firmwareBlockSize + this.StartAddress
                });
            }
            this.WriteDataToBlock(firmwareBlockSize, index, dataLength, BitConverter.GetBytes(this.Checksum));
        }

        public void CalculateChecksum()
        {
            foreach (FirmwareBlock firmwareBlock in this._firmwareBlocks)
            {
                for (int index = 0; index < firmwareBlock.PayloadSize; ++index)
                    this.Checksum += (uint)firmwareBlock.Payload[index];
            }
        }
        public void DebugDumpMemory(string fileName) // Test only!
        {
            List<string> lines = new List<string>();
            foreach (var firmwareBlock in _firmwareBlocks)
            {
                lines.Add(ByteArrayToString(firmwareBlock.Payload, firmwareBlock.PayloadSize));
            }
            System.IO.File.WriteAllLines(fileName, lines.ToArray());
        }

        public void FillEmptySpace(uint blockSize)
        {
            // Bytes never written keep their 0xFF fill and are sent that way; the last block keeps
            // the size from its last write.
            for (int i = 0; i < _firmwareBlocks.Count - 1; i++)
            {
                _firmwareBlocks[i].PayloadSize = (int)blockSize;
            }
        }

        private string ByteArrayToString(byte[] ba, int size)
        {
            StringBuilder hex = new StringBuilder(size * 2);
            for (int i = 0; i < size; i++)
            {
                hex.AppendFormat("{0:X2}", ba[i]);
            }

            return hex.ToString();
        }

        private void WriteDataToBlock(uint blockSize, uint address, int dataLength, byte[] data)
        {
            // Trace for address 478, length 4 and block size 240: block 1, offset 238, with 2
            // bytes written there and the remaining 2 at the start of block 2.
            int blockOffset = (int)(address / blockSize);
            int offsetInBlock = (int)(address % blockSize);
            var firstBlock = _firmwareBlocks[blockOffset];

            int offsetInSecondBlock = (offsetInBlock + dataLength) - (int)blockSize;
            var bytesInFirstBlock = (int)Math.Min(blockSize - (uint)offsetInBlock, dataLength);

            Buffer.BlockCopy(data, 0, firstBlock.Payload, offsetInBlock, bytesInFirstBlock);
            // PayloadSize becomes the end of this write, not the largest end so far, so a later
            // write at a lower offset shortens the block until FillEmptySpace widens it.
            firstBlock.PayloadSize = offsetInBlock + bytesInFirstBlock;

            if (offsetInSecondBlock > 0)
            {
                var secondBlock = _firmwareBlocks[blockOffset + 1];
                Buffer.BlockCopy(data, dataLength - offsetInSecondBlock, secondBlock.Payload, 0, offsetInSecondBlock);
                secondBlock.PayloadSize = offsetInSecondBlock;
            }
        }

    }
}
