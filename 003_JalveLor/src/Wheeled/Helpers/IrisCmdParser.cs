/*
 * Expands packed output and switch words into dictionaries keyed by fixed names, one entry per
 * name, where the name at position i takes bit i of the value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NLog;

namespace JalveLor.Wheeled.Helpers
{
    public static class IrisCmdParser
    {
        static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        static readonly string[] switchString = 
        {
            "IgnitionOff","IgnitionRun","Highbeam","IgnitionStart",
            "PtoOff","SS5","SeatOccupied","SeatNotOccupied",
            "ParkBrakeOn","ParkBrakeOff","ReverseSwitchActive","WeightTransfer",
            "SS12","SS13","DeckPresent","SS15",
            "PtoON","WorkLight","OilPresssure"
        };

        static readonly string[] outputString =
        {
            "AuxiliaryPower","PTO","FuelSolenoid","StarterSolenoid",
            "HeadLights","HLVB","EngineKill","Buzzer",
            "AUX2","VBEN","VSEN","PEN"
        };

        public static Dictionary<string, bool> OutputStatusParser(ushort outputs)
        {
            _log?.Debug($"Outputs: {outputs}");

            Dictionary<string, bool> dict = new Dictionary<string, bool>();
            // On a little-endian machine BitConverter yields the least significant byte first, so
            // BitArray index i is bit i of the value; outputs 0x0005 make AuxiliaryPower and
            // FuelSolenoid true. Only the 12 named bits are read, and the top four are ignored.
            BitArray bitArray = new BitArray(BitConverter.GetBytes(outputs));

            // Reading the outputs from right to left
            for (int i = 0; i < outputString.Length; i++)
            {
                dict.Add(outputString[i], bitArray[i]);
            }

            return dict;
        }

        public static Dictionary<string, bool> AnalogSwitchStatusParser(uint switches)
        {
            _log?.Debug($"Analog Switches: {switches}");

            Dictionary<string, bool> dict = new Dictionary<string, bool>();
            // There are 19 switch names, so bits 0 to 18 are read and bits 19 to 31 are ignored.
            BitArray bitArray = new BitArray(BitConverter.GetBytes(switches));

            // Reading the switches from right to left
            for (int i = 0; i < switchString.Length; i++)
            {
                dict.Add(switchString[i], bitArray[i]);
            }

            return dict;
        }
    }
}
