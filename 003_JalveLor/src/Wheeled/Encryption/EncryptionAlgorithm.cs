/*
 * Turns a 64-bit token into another 64-bit value with a 16-round Feistel cipher over two 32-bit
 * halves, keyed from fixed ASCII key bytes. One shared instance is created lazily under a lock.
 * Its constructor runs the key schedule once, rewriting the 18 round keys and the four 256-entry
 * boxes that each later encryption reads.
 */
using System;
using System.Text;
using JalveLor.AlleZo;

namespace JalveLor.Wheeled.Encryption
{
    public class EncryptionAlgorithm
    {
        public static EncryptionAlgorithm InitEncryptionAlgorithm
        {
            get
            {
                lock (padlock)
                {
                    return _encryption ??= new EncryptionAlgorithm();
                }
            }
        }

        private static EncryptionAlgorithm _encryption { get; set; } = null;
        private readonly byte[] myKey = ASCIIEncoding.ASCII.GetBytes("KEY_PLACEHOLDER");
        private static readonly object padlock = new object();
        private readonly UInt32[] pArray = {
         0x243F6A88,0x85A308D3,0x13198A2E,0x03707344,0xA4093822,0x299F31D0,0x082EFA98,0xEC4E6C89,
         0x452821E6,0x38D01377,0xBE5466CF,0x34E90C6C,0xC0AC29B7,0xC97C50DD,0x3F84D5B5,0xB5470917,
         0x9216D5D9,0x8979FB1B
        };
        private uint[,] sBox = new uint[4, 256];

        private EncryptionAlgorithm() 
        {
            initializeArray();
        }

        /// <summary>
        /// The high 32 bits become the left half and the low 32 bits the right. On return the
        /// halves rejoin in that order, and adding gives the same result as OR-ing because the
        /// right half fits in 32 bits.
        /// </summary>
        public ulong GetEncryptedKey(AlleZo.AlleZo device, ulong token)
        {
            uint leftHalf = 0;
            uint rightHalf = 0;
            leftHalf = (uint)(token >> 32);
            rightHalf = (uint)token & 0xffffffff;

            encrypt(ref leftHalf, ref rightHalf);

            return (((ulong)(leftHalf) << 32) + (rightHalf));
        }

        private void initializeArray()
        {
            int arrayCounter = 0;
            uint leftHalf;
            uint rightHalf;
            UInt32 tempKey;
            int passKeyCounter;

            for (int boxCounter = 0; boxCounter < 4; boxCounter++)
            {
                for (int boxArrayCounter = 0; boxArrayCounter < 256; boxArrayCounter++)
                {
                    // The boxes start as the 18 round-key words repeated cyclically, so box 0
                    // entries 0, 18 and 36 all hold the first word.
                    sBox[boxCounter, boxArrayCounter] = pArray[arrayCounter];
                    arrayCounter++;
                    arrayCounter = (arrayCounter < 18) ? arrayCounter : 0;
                }
            }

            passKeyCounter = 0;
            for (int forCounter = 0; forCounter < 18; forCounter++)
            {
                tempKey = 0;
                arrayCounter = 0;

                while (arrayCounter < 4)
                {
                    // Key bytes are packed four at a time, most significant first, wrapping back
                    // to the key's start; bytes b0..b3 give b0<<24 | b1<<16 | b2<<8 | b3.
                    tempKey = (tempKey << 8) | myKey[passKeyCounter];
                    passKeyCounter++;
                    passKeyCounter = (passKeyCounter < myKey.Length) ? passKeyCounter : 0;

                    arrayCounter++;
                }

                pArray[forCounter] ^= tempKey;
            }

            leftHalf = 0;
            rightHalf = 0;

            // Starting from a zero block, each encryption's output overwrites the next pair of
            // round keys and feeds the next encryption. The chain then continues through all 512
            // box entries, so this step must follow the box fill and the key mixing.
            for (int forCounter = 0; forCounter < 18; forCounter += 2)
            {
                encrypt(ref leftHalf, ref rightHalf);
                pArray[forCounter] = leftHalf;
                pArray[forCounter + 1] = rightHalf;
            }

            for (int boxCounter = 0; boxCounter < 4; boxCounter++)
            {
                for (int boxArrayCounter = 0; boxArrayCounter < 256; boxArrayCounter += 2)
                {
                    encrypt(ref leftHalf, ref rightHalf);
                    sBox[boxCounter, boxArrayCounter] = leftHalf;
                    sBox[boxCounter, boxArrayCounter + 1] = rightHalf;
                }
            }
        }

        private void encrypt(ref UInt32 leftHalf, ref UInt32 rightHalf)
        {
            for (int arrayCounter = 0; arrayCounter < 16; arrayCounter += 2)
            {
                leftHalf = leftHalf ^ pArray[arrayCounter];
                rightHalf = rightHalf ^ BF_Function(leftHalf);
                rightHalf = rightHalf ^ pArray[arrayCounter + 1];
                leftHalf = leftHalf ^ BF_Function(rightHalf);
            }

            leftHalf = leftHalf ^ pArray[16];
            rightHalf = rightHalf ^ pArray[17];

            swap(ref leftHalf, ref rightHalf);
        }

        private void swap(ref UInt32 value1, ref UInt32 value2)
        {
            UInt32 temp = value1;
            value1 = value2;
            value2 = temp;
        }

        private UInt32 BF_Function(uint value1)
        {
            // The four bytes of the value, most significant first, index boxes 0 to 3 and combine
            // as ((S0 + S1) XOR S2) + S3, with uint addition wrapping modulo 2^32.
            return ((sBox[0, (value1 >> 24)] + sBox[1, (value1 >> 16) & 0x000000ff]) ^ sBox[2, (value1 >> 8) & 0x000000ff]) + sBox[3, value1 & 0x000000ff];
        }
    }
}
