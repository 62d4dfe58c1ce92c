/*
 * Turns raw status words from several controllers into lists of integer codes, each a base from
 * the static fields plus an offset. Three mappings do the work. One adds base + bit index for each
 * set bit, one adds base + a counter that steps once per bit in a bit window, and one adds base +
 * a byte value. Each public TryParse builds a new list and returns false if the mapping throws,
 * true otherwise, so true with an empty list means nothing was flagged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NLog;

namespace JalveLor.Wheeled.Helpers
{
    public static class ErrorCodeParser
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A 32-bit word mapped bit by bit spans base to base + 31; for example, BMS warnings take
        /// 256..287, below the BMS error base of 512.
        /// </summary>
        private static readonly int BMSWarningCodeSpecific = 256;
        private static readonly int BMSErrorCodeSpecific = 512;
        private static readonly int BMSHazardCodeSpecific = 768;
        private static readonly int TractionErrorCodeSpecific = 1024;
        private static readonly int CuttingErrorCodeSpecific = 1280;
        /// <summary>
        /// Offsets for the three MCU bytes are 8 apart, matching the byte width. For traction, byte
        /// 1 gives 1048..1055, byte 2 gives 1056..1063 and byte 3 gives 1064..1071.
        /// </summary>
        private static readonly int MCUValue1Offset = 24;
        private static readonly int MCUValue2Offset = 32;
        private static readonly int MCUValue3Offset = 40;
        private static readonly int VCUHeatCodeSpecific = 4096;
        private static readonly int VCUSystemErrorSpecific = 1000;
        /// <summary>
        /// The second VCU heat word starts 32 codes after the first, right after its 32 bits:
        /// 4128..4159.
        /// </summary>
        private static readonly int VCUHeatErrorOffset = 32;
        private static readonly int HybridVCUerrBits = 1000;
        private static readonly int HybridVCUerrStatus = 1100; // SOC, SOH
        private static readonly int P524XRTPDO4ErrorBits = 4608; // 5.0 stopped working
        private static readonly int P524XRCtrlStatus = 4704; // 5.1 Stopped working
        private static readonly int P524XRCtrlStatusBattery = 4752; // 5.2 Battery packet is out of range
        private static readonly int P524XRSpeedActuatorFeedback = 4864; // 5.3 Speed Actuator failure (5.3.0, 5.3.1, 5.3.2)

        public static bool TryParse_BMS_WarningCodes(out List<int> warningList, uint value1, uint value2 = 0)
        {
            warningList = new List<int>();
            try
            {
                // value1 = 0x5 sets bits 0 and 2, giving [256, 258]. The cast keeps all 32 bits,
                // so bit 31 gives 287.
                ErrorCodeMapping(new BitArray(new int[] { (int)(value1 & 0xffffffff) }), warningList, BMSWarningCodeSpecific);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static bool TryParse_BMS_ErrorCodes(out List<int> errorList, uint value1, uint value2 = 0)
        {
            errorList = new List<int>();
            try
            {
                ErrorCodeMapping(new BitArray(new int[] { (int)(value1 & 0xffffffff) }), errorList, BMSErrorCodeSpecific);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static bool TryParse_BMS_HazardCodes(out List<int> hazardList, uint value1, uint value2 = 0)
        {
            hazardList = new List<int>();
            try
            {
                ErrorCodeMapping(new BitArray(new int[] { (int)(value1 & 0xffffffff) }), hazardList, BMSHazardCodeSpecific);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static bool TryParseTractionErrorCodes(byte value1, byte value2, byte value3, out List<int> errorList)
        {
            errorList = new List<int>();
            try
            {
                // value2 = 0x01 adds 1056 and value1 = 0x80 adds 1055. Codes come out byte by
                // byte, lowest bit first.
                Parse_MCU_ErrorCode(value1, TractionErrorCodeSpecific + MCUValue1Offset, errorList);
                Parse_MCU_ErrorCode(value2, TractionErrorCodeSpecific + MCUValue2Offset, errorList);
                Parse_MCU_ErrorCode(value3, TractionErrorCodeSpecific + MCUValue3Offset, errorList);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static bool TryParseCuttingErrorCodes(byte value1, byte value2, byte value3, out List<int> errorList)
        {
            errorList = new List<int>();
            try
            {
                // Same layout from the cutting base, giving codes 1304..1327.
                Parse_MCU_ErrorCode(value1, CuttingErrorCodeSpecific + MCUValue1Offset, errorList);
                Parse_MCU_ErrorCode(value2, CuttingErrorCodeSpecific + MCUValue2Offset, errorList);
                Parse_MCU_ErrorCode(value3, CuttingErrorCodeSpecific + MCUValue3Offset, errorList);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static bool TryParseVCUHeatCodes(uint value1, uint value2, out List<int> heatErrorList)
        {
            heatErrorList = new List<int>();
            try
            {
                BitArray bitCode1 = new BitArray(new int[] { (int)(value1 & 0xffffffff) });
                BitArray bitCode2 = new BitArray(new int[] { (int)(value2 & 0xffffffff) });
                // Bit 0 of value1 gives 4096, and bit 0 of value2 gives 4128.
                ErrorCodeMapping(bitCode1, heatErrorList, VCUHeatCodeSpecific);
                ErrorCodeMapping(bitCode2, heatErrorList, VCUHeatCodeSpecific + VCUHeatErrorOffset);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static bool TryParseMixedSpecificCodes(UInt16 value1, out List<int> systemErrorList)
        {
            systemErrorList = new List<int>();
            // The window covers bits 6..10 because the last bit is exclusive, and codes start at
            // base + 1. So 0x0040 gives 1001, 0x0400 gives 1005, and bits outside 6..10 are
            // ignored.
            int startBitPosition = 6;
            int lastBitPosition = 11;

            try
            {
                BitArray bitCode = new BitArray(new[] { value1 & 0xffff });
                SpecificBitsMapping(bitCode, systemErrorList, VCUSystemErrorSpecific, startBitPosition, lastBitPosition);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static bool TryParseHybridRalretraPDO1(byte value1, uint value2, out List<int> systemErrorList)
        {
            systemErrorList = new List<int>();
            int startBitPosition = 0;
            int lastBitPosition = 23;
            int errorCodeStart = 0;

            // A non-zero status byte adds 1100 + value, so 3 gives 1103; zero adds nothing.
            if (value1 > 0)
            {
                try
                {
                    ErrorCodeMappingPDO(value1, systemErrorList, HybridVCUerrStatus);
                }
                catch
                {
                    return false;
                }
            }

            try
            {
                BitArray bitCode = new BitArray(new int[] { (int)(value2 & 0xffffffff) });
                // Bits 0..22 map with the counter starting at 0, so bit 4 gives 1004; bit 23 and
                // above are ignored.
                SpecificBitsMapping(bitCode, systemErrorList, HybridVCUerrBits, startBitPosition, lastBitPosition, errorCodeStart);
            }
            catch
            {
                return false;
            }
            return true;
        }

        // Note: Bit shifting operation done once in HybridMCU 
        public static bool TryParseP524XRPDO4(uint value1, out List<int> systemErrorList)
        {
            systemErrorList = new List<int>();
            try
            {
                BitArray bitCode = new BitArray(new int[] { (int)(value1 & 0xffffffff) });
                // Bit i gives 4608 + i.
                ErrorCodeMapping(bitCode, systemErrorList, P524XRTPDO4ErrorBits);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static bool TryParseP524XRCtrlStatusError(byte value1, out List<int> systemErrorList)
        {
            systemErrorList = new List<int>();
            // The window [3, 4) holds only bit 3, and the counter starts at 1. So 0x08 gives 4705,
            // and no other bit adds anything.
            int startBitPosition = 3;
            int lastBitPosition = 4;

            try
            {
                BitArray bitCode = new BitArray(new int[] { value1 & 0xff });
                SpecificBitsMapping(bitCode, systemErrorList, P524XRCtrlStatus, startBitPosition, lastBitPosition, 1);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static bool Try_Parse_P524XR_Ctrl_Battery(byte value1, out List<int> systemErrorList)
        {
            systemErrorList = new List<int>();
            int upperLimit = 100;
            try
            {
                // The test is strictly greater: 100 passes and 101 adds 4752.
                if (value1 > upperLimit)
                {
                    systemErrorList.Add(P524XRCtrlStatusBattery);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static bool TryParseP524XRSpeedActuatorError(uint value, out List<int> systemErrorList)
        {
            systemErrorList = new List<int>();
            // Bits 37 and 35 of the 64-bit feedback are bits 5 and 3 of its upper 32-bit word.
            int startBitPosition = 37 - 32;
            int lastBitPosition = 38 - 32;
            int startBitPosition2 = 35 - 32;
            int lastBitPosition2 = 36 - 32;

            try
            {
                BitArray bitCode = new BitArray(new int[] { (int)(value & 0xffffffff) });
                // Each window holds one bit with the counter at 0, so bit 5 and bit 3 each give
                // 4864. Thus 0x28 yields [4864, 4864] and 0x20 yields [4864].
                SpecificBitsMapping(bitCode, systemErrorList, P524XRSpeedActuatorFeedback, startBitPosition, lastBitPosition, 0);
                SpecificBitsMapping(bitCode, systemErrorList, P524XRSpeedActuatorFeedback, startBitPosition2, lastBitPosition2, 0);
            }
            catch
            {
                return false;
            }

            return true;
        }

        private static void Parse_MCU_ErrorCode(byte val, int uniqueVal, List<int> errorList)
        {
            // A one-byte BitArray has 8 bits, so each byte maps to uniqueVal..uniqueVal + 7.
            ErrorCodeMapping(new BitArray(new byte[] { (byte)(val & 0xff) }), errorList, uniqueVal);
        }

        /// <summary>
        /// Adds uniqueValue + i for each set bit i, in ascending bit order. bitCode.Length sets the
        /// range: 32 for an int word and 8 for a byte.
        /// </summary>
        private static void ErrorCodeMapping(BitArray bitCode, List<int> updatedList, int uniqueValue)
        {
            // validate bit by bit for error code
            for (int i = 0; i < bitCode.Length; i++)
            {
                if (bitCode.Get(i))
                {
                    updatedList.Add(uniqueValue + i);
                    _log?.Debug($"ErrorCode: {uniqueValue + i}");
                }
            }
        }

        /// <summary>
        /// No bit decoding is done here; the whole value is an offset from the base.
        /// </summary>
        private static void ErrorCodeMappingPDO(int value, List<int> updatedList, int uniqueValue)
        {
            updatedList.Add(uniqueValue + value);
            _log?.Debug($"ErrorCode: {uniqueValue + value}");
        }

        /// <summary>
        /// Walks the bits from startBit up to, but not including, lastBit. errorCodeStart steps for
        /// every bit in the window, set or not, so a code reflects the bit's position in the
        /// window. For example, with startBit 6, lastBit 11 and errorCodeStart 1, a set bit 8 gives
        /// base + 3. A bit past the BitArray length throws, and the callers turn that into false.
        /// </summary>
        private static void SpecificBitsMapping(BitArray bitCode, List<int> updatedList, int uniqueValue, int startBit, int lastBit, int errorCodeStart = 1)
        {
            for (int i = startBit; i < lastBit; i++)
            {
                if (bitCode.Get(i))
                {
                    updatedList.Add(uniqueValue + errorCodeStart);
                    _log?.Debug($"ErrorCode: {uniqueValue + errorCodeStart}");
                }

                errorCodeStart++;
            }
        }

        /// <summary>
        /// Reads bits startBit..endBit, both inclusive, as an unsigned number with startBit as the
        /// low bit. For example, bits 2..4 of 0b10100 give 1 + 4 = 5. Bounds that are out of range
        /// or reversed return 0.
        /// </summary>
        private static int BinaryToDecimalFromBitArray(BitArray bitArray, int startBit, int endBit)
        {
            int decimalValue = 0;

            if (startBit >= 0 && startBit <= endBit && endBit < bitArray.Length)
            {
                for (int i = startBit; i <= endBit; i++)
                {
                    if (bitArray[i])
                    {
                        decimalValue |= (1 << (i - startBit));
                    }
                }
            }

            return decimalValue;
        }
    }
}
