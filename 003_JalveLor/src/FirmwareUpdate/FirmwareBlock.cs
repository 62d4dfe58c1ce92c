/*
 * One slice of the image: its target address, a buffer prefilled with 0xFF so unwritten bytes go
 * out as 0xFF, and the count of bytes to send.
 */
namespace JalveLor.FirmwareUpdate
{
    public class FirmwareBlock
    {
        public FirmwareBlock(uint blockSize)
        {
            this.Payload = new byte[blockSize];
            for (int index = 0; index < blockSize; index++)
                this.Payload[index] = 0xff;
        }

        public uint Address { get; set; }

        public byte[] Payload { get; private set; }

        public int PayloadSize { get; set; }
    }
}
