/*
 * Drives the top LEDs on one mower node by sending Led.SetMode commands. A caller-supplied map
 * gives the LED index to send for each color. SetMode first switches every mapped color off and
 * then sets only the requested one, so only that color is left on.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class Toplights : NoCacheComponentBase, IToplights
    {
        private const string SetModeMessage = "Led.SetMode(index:{0}, mode:{1})";
        private readonly MowerNode _mowerNode;
        private readonly Dictionary<ToplightColor, byte> _colorMap;

        public Toplights(SendHelper sendHelper, MowerNode mowerNode, Dictionary<ToplightColor, byte> colorMap) : base(
            sendHelper)
        {
            _mowerNode = mowerNode;
            _colorMap = colorMap;
        }

        public async Task SetMode(ToplightColor color, LedMode mode)
        {
            await SetOff();

            // The Dictionary indexer throws KeyNotFoundException for a color missing from the map,
            // after the other LEDs have already been switched off. For example, a color mapped to
            // 2 with Flashing sends Led.SetMode(index:2, mode:2).
            var actualColor = _colorMap[color];
            var actualMode = LedModeToByte(mode);
            var message = string.Format(SetModeMessage, actualColor, actualMode);
            await SendHelper.ExecFunction(message, _mowerNode);
        }

        public async Task SetOff()
        {
            foreach (var color in _colorMap.Keys)
            {
                var actualColor = _colorMap[color];
                var actualMode = LedModeToByte(LedMode.Off);
                var message = string.Format(SetModeMessage, actualColor, actualMode);
                await SendHelper.ExecFunction(message, _mowerNode);
            }
        }

        private static byte LedModeToByte(LedMode mode)
        {
            return mode switch
            {
                LedMode.Off => (byte)0,
                LedMode.On => 1,
                LedMode.Flashing => 2,
                LedMode.Pulsing => 3,
                _ => throw new ArgumentOutOfRangeException(nameof(mode), $"{mode} is not valid")
            };
        }
    }
}
