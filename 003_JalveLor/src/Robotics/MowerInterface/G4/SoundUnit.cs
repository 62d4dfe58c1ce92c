/*
 * Sends beeper and alarm start and stop commands to one node. Start calls pass the sound type as
 * its integer value, and every call awaits the send but ignores whether it failed.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// Beeper and alarm sounds played by the given node.
    /// </summary>
    public class SoundUnit : NoCacheComponentBase, ISoundUnit
    {
        private const string StartBeeperMessage = "Sound.StartBeeper(soundType:{0})";
        private const string StopBeeperMessage = "Sound.StopBeeper()";
        private const string StartAlarmMessage = "Sound.StartAlarm(soundType:{0})";
        private const string StopAlarmMessage = "Sound.StopAlarm()";

        private readonly MowerNode _soundNode;

        public SoundUnit(SendHelper sendHelper, MowerNode soundNode, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper)
        {
            _soundNode = soundNode;
        }

        /// <summary>
        /// Always reports Available; no node state is read.
        /// </summary>
        public Task<ReadyState> GetReadyState()
        {
            return Task.FromResult(ReadyState.Available);
        }

        public async Task StartBeeper(SoundType soundType)
        {
            // The enum is cast to int so the message carries the number; a sound type of value 2,
            // for example, gives Sound.StartBeeper(soundType:2).
            await SendHelper.ExecFunction(string.Format(StartBeeperMessage, (int)soundType), _soundNode);
        }

        public async Task StartAlarm(SoundType soundType)
        {
            await SendHelper.ExecFunction(string.Format(StartAlarmMessage, (int)soundType), _soundNode);
        }

        public async Task StopBeeper()
        {
            await SendHelper.ExecFunction(StopBeeperMessage, _soundNode);
        }

        public async Task StopAlarm()
        {
            await SendHelper.ExecFunction(StopAlarmMessage, _soundNode);
        }
    }
}
