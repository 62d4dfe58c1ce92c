/*
 * Fletcher-style checksum with both running sums kept modulo 255. CalcCheckSum packs them as CB1
 * << 8 | CB0, and CalCheckBytes derives two bytes that bring the sum to zero when appended to the
 * data.
 */
namespace JalveLor.Wheeled.BeldedorBusTranseiver
{
    public class Checksum
    {
        public void CalcCheckSum(byte[] packetData, int length, ref ushort checksum)
        {
            ushort CB0 = 0;
            ushort CB1 = 0;

            for (int i = 0; i < length; i++)
            {
                CB0 = (ushort)((CB0 + packetData[i]) % 0xff);
                CB1 = (ushort)((CB1 + CB0) % 0xff);
            }

            checksum = (ushort)(CB1 << 8 | CB0);
        }

        public void CalCheckBytes(ushort sum, out byte CB0, out byte CB1)
        {
            byte CSL = (byte)(sum & 0x00FF);
            byte CSH = (byte)((sum >> 8) & 0x00FF);

            CB0 = (byte)(0xFF - ((CSL + CSH) % 0xFF));
            CB1 = (byte)(0xFF - ((CSL + CB0) % 0xFF));
        }
    }
}
