/*
 * Decodes packed controller status words into dictionaries of named flags and labelled states.
 * Each public Try_Parse method wraps the value in a BitArray, whose index i is bit i, then pulls
 * out multi-bit fields with BinaryToDecimalFromBitArray or reads single bits. It fills its out
 * dictionaries through the private mapping helpers, which add one entry per matched label and log
 * the result. Any exception thrown while mapping is swallowed and reported as false, leaving the
 * out dictionaries holding whatever was added before the failure. A field value with no label in
 * its table adds no entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NLog;

namespace JalveLor.Wheeled.Helpers
{
    public static class StatusCodeParser
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        static readonly string[] TPDO1Strings = new string[] {
            "remoteModeSw",
            "pBrakeEngaged",
            "pBrakeReleased",
            "spdEnableSens",
            "engineStartBtn",
            "engineStopBtn"
        };

        static readonly string[] TPDO2Strings = new string[]
        {
            "pBrakeOn",
            "spdEnableActOn",
            "deckUp",
            "deckDown",
            "startEngine",
            "stopEngine"
        };

        static readonly string[] ControllerDigitalButtonsStrings = new string[]
        {
            "engineOn",
            "engineOff",
            "ptoOn",
            "ptoOff",
            "toolUp",
            "toolDown",
            "rabbitMode",
            "pBrake"
        };

        static readonly string[] ControllerStatusStrings = new string[]
        {
            "Invalid",
            "SystemRunning",
            "SystemStopped",
            "Invalid"
        };

        /// <summary>
        /// Indexed by the 4-bit machine-state field; its 14 labels cover values 0 to 13, so 14 and
        /// 15 produce no entry.
        /// </summary>
        static readonly string[] TPDO3MachineState = new string[]
        {
            "0: Init",
            "1: StartDelay",
            "2: Reset",
            "3: Manual Mode",
            "4: Wait spd act CAN",
            "5: Wait center spd act",
            "6: Wait remote start",
            "7: Wait spd ctrl disabled",
            "8: init remote mode",
            "9: Wait spd ctrl enable",
            "10: Remote mode inactive",
            "11: Pickup mode",
            "12: Remote mode active",
            "13: Emergency stop"
        };

        /// <summary>
        /// Eight labels for a 4-bit field, so p-brake values 8 to 15 produce no entry.
        /// </summary>
        static readonly string[] TPDO3PBrakeState = new string[]
        {
            "0: Init",
            "1: Manual mode",
            "2: Remote mode init",
            "3: Released",
            "4: Engaging",
            "5: Engaged",
            "6: Releasing",
            "7: Error"
        };

        /// <summary>
        /// Four labels for a 4-bit field, so engine values 4 to 15 produce no entry.
        /// </summary>
        static readonly string[] TPDO3EngineState = new string[]
        {
            "0: Init",
            "1: Engine off",
            "2: Wait stabilize",
            "3: Engine on"
        };

        /// <summary>
        /// One label per bit from 12 to 18, in that order.
        /// </summary>
        static readonly string[] TPDO3RestState = new string[]
        {
            "Remote mode",
            "Remote Active",
            "Pickup mode",
            "Spd act centered",
            "RC status OK",
            "Rabbit mode",
            "PTO engaged"
        };

        /// <summary>
        /// Keys for the three string results of Try_Parse_P524XR_Ctrl_Status, chosen by position.
        /// </summary>
        static readonly string[] P524XRSystemStates = new string[]
        {
            "SystemStatus: ",
            "Speed reduction level: ",
            "Stop reason: "
        };

        /// <summary>
        /// Six labels for the 3-bit speed-reduction field, so values 6 and 7 produce no entry.
        /// </summary>
        static readonly string[] SpeedReductionLevelStrings = new string[]
        {
            "None",
            "1st step",
            "2nd step",
            "3rd step",
            "4th step",
            "5thstep"
        };

        static readonly string[] StopReasonStrings = new string[]
        {
            "Link lost",
            "Stop button",
            "no stop reason"
        };

        /// <summary>
        /// Maps bits 0 to 5 of the byte to the six TPDO1 names; bits 6 and 7 are not reported.
        /// </summary>
        static public bool Try_Parse_TPDO1_Status(byte value, out Dictionary<string, bool> statusCodes)
        {
            statusCodes = new Dictionary<string, bool>();
            try
            {
                StatusCodeMapping(new BitArray(new int[] { value & 0xFF }), statusCodes, TPDO1Strings);
            }
            catch
            {
                return false;
            }

            return true;
        }

        static public bool Try_Parse_TPDO2_Status(byte value, out Dictionary<string, bool> statusCodes)
        {
            statusCodes = new Dictionary<string, bool>();
            try
            {
                StatusCodeMapping(new BitArray(new int[] { value & 0xFF }), statusCodes, TPDO2Strings);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each of the eight bits maps to one button name, with bit 0 mapping to engineOn.
        /// </summary>
        static public bool Try_Parse_ControllerDigitalButtons_Status(byte value, out Dictionary<string, bool> statusCodes)
        {
            statusCodes = new Dictionary<string, bool>();
            try
            {
                StatusCodeMapping(new BitArray(new int[] { value & 0xFF }), statusCodes, ControllerDigitalButtonsStrings);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Worked example: 0x3153 has engine bits 0-3 = 3 (Engine on), p-brake bits 4-7 = 5
        /// (Engaged) and machine bits 8-11 = 1 (StartDelay). Bits 12 and 13 are set, so Remote mode
        /// and Remote Active are true and the other five rest flags are false.
        /// </summary>
        static public bool Try_Parse_TPDO3_State(UInt32 value, out Dictionary<string, string> stateCodes, out Dictionary<string, bool> statusCodes)
        {

            stateCodes = new Dictionary<string, string>();
            statusCodes = new Dictionary<string, bool>();
            string partnameMachineState = "Machine State";
            string partnamePBrakeState = "PBrake State";
            string partnameEngineState = "Engine State";
            int machineStateStartBit = 8, machineStateEndBit = 11;
            int pBrakeStateStartBit = 4, pBrakeStateEndBit = 7;
            int engineStateStartBit = 0, engineStateEndBit = 3;
            int restBitStartBit = 12, restBitEndBit = 18;

            try
            {
                BitArray tPDO3BitArray = new BitArray(new int[] { (int)value & -1 });

                TPDO3_Status_Mappning(BinaryToDecimalFromBitArray(tPDO3BitArray, machineStateStartBit, machineStateEndBit), stateCodes, TPDO3MachineState, partnameMachineState);
                TPDO3_Status_Mappning(BinaryToDecimalFromBitArray(tPDO3BitArray, pBrakeStateStartBit, pBrakeStateEndBit), stateCodes, TPDO3PBrakeState, partnamePBrakeState);
                TPDO3_Status_Mappning(BinaryToDecimalFromBitArray(tPDO3BitArray, engineStateStartBit, engineStateEndBit), stateCodes, TPDO3EngineState, partnameEngineState);

                StatusCodeSpecificMapping(restBitStartBit, restBitEndBit, tPDO3BitArray, statusCodes, TPDO3RestState);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The current is the 9-bit field at bits 14 to 22, read with bit 14 as its lowest bit, so
        /// it ranges from 0 to 511; a value with only bit 16 set gives 4.
        /// </summary>
        static public bool Try_Parse_Speed_Actuator_Feedback(UInt32 value, out int measuredCurrent)
        {
            measuredCurrent = 0;

            int startBit = 14, endBit = 22;
            try
            {
                BitArray cSpeedFeedbackBitArray = new BitArray(new int[] { (int)value & -1 });

                measuredCurrent = BinaryToDecimalFromBitArray(cSpeedFeedbackBitArray, startBit, endBit);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Worked example: 0x26 gives status bits 0-1 = 2 (SystemStopped), stop bit 2 = 1 (Stop
        /// button), tether bit 4 clear, and speed bits 5-7 = 1 (1st step).
        /// </summary>
        static public bool Try_Parse_P524XR_Ctrl_Status(byte value1, out Dictionary<string, string> statusCodes, out Dictionary<string, bool> teatherOpStatus)
        {
            teatherOpStatus = new Dictionary<string, bool>();
            statusCodes = new Dictionary<string, string>();
            int systemStatus;
            int controllerStatusStartBit = 0, controllerStatusEndBit = 1;
            int speedReductionLevelStatusStartBit = 5, speedReductionLevelStatusEndBit = 7;
            int tetherActiveBit = 4;
            int ready2TetherBit = 4;
            int stopReasonStartBit = 2, stopReasonEndBit = 2;

            try
            {
                BitArray P524XR_StatusLSB_BitArray = new BitArray(new int[] { value1 & 0xFF });

                // The start and last bit are both 4, so exactly one tether entry is added. A wider
                // range would repeat the same key and make Add throw.
                TetherOperationMappning(P524XR_StatusLSB_BitArray, teatherOpStatus, tetherActiveBit, ready2TetherBit);

                // The 2-bit status always lands on one of the four ControllerStatusStrings labels.
                systemStatus = BinaryToDecimalFromBitArray(P524XR_StatusLSB_BitArray, controllerStatusStartBit, controllerStatusEndBit);

                SystemStatesMappning(systemStatus, statusCodes, P524XRSystemStates, ControllerStatusStrings, 0);
                SystemStatesMappning(BinaryToDecimalFromBitArray(P524XR_StatusLSB_BitArray, speedReductionLevelStatusStartBit, speedReductionLevelStatusEndBit), statusCodes, P524XRSystemStates, SpeedReductionLevelStrings, 1);
                

                // A stop reason is read from bit 2 only while the system is stopped; otherwise
                // index 2 forces the no-stop-reason label.
                if (systemStatus == 2)
                {
                    SystemStatesMappning(BinaryToDecimalFromBitArray(P524XR_StatusLSB_BitArray, stopReasonStartBit, stopReasonEndBit), statusCodes, P524XRSystemStates, StopReasonStrings, 2);
                }
                else
                {
                    SystemStatesMappning(2, statusCodes, P524XRSystemStates, StopReasonStrings, 2);
                }
                
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Bit i gets the name at index i, for as many names as the table holds, so the table must
        /// not be longer than the BitArray.
        /// </summary>
        private static void StatusCodeMapping(BitArray bitCodes, Dictionary<string, bool> statusCodes, string[] strings)
        {
            for (int bitNumber = 0; bitNumber < strings.Length; bitNumber++)
            {
                statusCodes.Add(strings[bitNumber], bitCodes[bitNumber]);
            }

            _log?.Debug(statusCodes);
        }

        /// <summary>
        /// Names are taken from index 0 upward as the bits run from startBit to endBit inclusive.
        /// The table therefore needs at least endBit - startBit + 1 names, or the lookup throws.
        /// </summary>
        private static void StatusCodeSpecificMapping(int startBit, int endBit, BitArray bitCodes, Dictionary<string, bool> statusCodes, string[] strings)
        {
            int stringSpaceCounter = 0;
            for (int bitNumber = startBit; bitNumber <= endBit; bitNumber++)
            {
                statusCodes.Add(strings[stringSpaceCounter], bitCodes[bitNumber]);
                stringSpaceCounter++;
            }

            _log?.Debug(statusCodes);
        }

        /// <summary>
        /// Reads bits startBit to endBit inclusive as an unsigned number with startBit as its
        /// lowest bit; bits 8 to 11 of 0x3153 give 1. An empty or out-of-bounds range returns 0
        /// rather than throwing.
        /// </summary>
        private static int BinaryToDecimalFromBitArray(BitArray bitArray, int startBit, int endBit)
        {
            int result = 0;

            if (startBit >= 0 && startBit <= endBit && endBit < bitArray.Length)
            {
                for (int i = startBit; i <= endBit; i++)
                {
                    if(bitArray[i] == true)
                    {
                        result |= 1 << ((i - startBit));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the label at index controllerStatus under the fixed SystemStatus key, and an index
        /// outside the table adds nothing. The loop amounts to a bounds-checked lookup.
        /// </summary>
        private static void Controller_Status_Mappning(int controllerStatus, Dictionary<string, string> statusCodes, string[] strings)
        {
            for (int bitNumber = 0; bitNumber < strings.Length; bitNumber++)
            {
                if (bitNumber == controllerStatus)
                {
                    statusCodes.Add("SystemStatus: ", strings[bitNumber]);
                }
            }

            _log?.Debug(statusCodes);
        }

        /// <summary>
        /// Adds strings[controllerStatus] under partname when the index is in range; otherwise the
        /// dictionary is left unchanged.
        /// </summary>
        private static void TPDO3_Status_Mappning(int controllerStatus, Dictionary<string, string> statusCodes, string[] strings, string partname)
        {
            for (int bitNumber = 0; bitNumber < strings.Length; bitNumber++)
            {
                if (bitNumber == controllerStatus)
                {
                    statusCodes.Add(partname, strings[bitNumber]);
                }
            }

            _log?.Debug(statusCodes);
        }

        /// <summary>
        /// Like TPDO3_Status_Mappning, but the key is systemStates[stringNumber], so each call site
        /// picks one of the P524XR result keys.
        /// </summary>
        private static void SystemStatesMappning(int bitArrayDecValue, Dictionary<string, string> statusCodes, string[] systemStates, string[] strings, int stringNumber)
        {
            for (int bitNumber = 0; bitNumber < strings.Length; bitNumber++)
            {
                if (bitNumber == bitArrayDecValue)
                {
                    statusCodes.Add(systemStates[stringNumber], strings[bitNumber]);
                }
            }

            _log?.Debug(statusCodes);
        }

        private static void TetherOperationMappning(BitArray bitCode, Dictionary<string, bool> statusCodes, int startBit, int lastBit)
        {
            for (int bitNumber = startBit; bitNumber <= lastBit; bitNumber++)
            {
                statusCodes.Add("Tether Operation :", bitCode[bitNumber]);
            }

            _log?.Debug(statusCodes);
        }
    }
}
