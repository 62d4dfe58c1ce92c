/*
 * Mower status for the P2Z variant. It adds a ready state built from a mower-state callback,
 * refuses shutdown while the stop button is inactive, and reports "not in charging station" for
 * main-node software versions starting with "40.152" or with no readable version. Operating
 * statistics are built from the motor-control node.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class MowerStatusP2Z : MowerStatus, IComponentReady
    {
        private readonly Func<Task<MowerState>> _mowerStateFunc;

        public MowerStatusP2Z(Func<Task<MowerState>> mowerStateFunc,
            SendHelper sendHelper,
            MowerNode mainNode,
            MowerNode bmsNode,
            MowerNode mainInstallerNode,
            MowerNode motorControlNode,
            bool cacheEnabled,
            TimeSpan expiresAfter)
            : base(sendHelper,
                mainNode,
                bmsNode,
                mainInstallerNode,
                new OperatingStatisticsP2Z(motorControlNode, sendHelper, cacheEnabled, expiresAfter))
        {
            _mowerStateFunc = mowerStateFunc;
        }

        public async Task<ReadyState> GetReadyState()
        {
            // The state comes from the supplied callback and not from a device query in this
            // class.
            var states = await _mowerStateFunc();
            var readyState = ReadyState.Available;

            // Available is always set; the StopButtonInactive flag is added when the stop button
            // is not active.
            if (!states.StopButtonActive)
            {
                readyState |= ReadyState.StopButtonInactive;
            }

            return readyState;
        }

        public override async Task<bool> ShutdownMower()
        {
            //Avoid ending up in zombie mode by fiddling with the stop button and the charger
            if ((await GetReadyState() & ReadyState.StopButtonInactive) != 0)
            {
                return false;
            }

            return await base.ShutdownMower();
        }

        public override async Task<bool?> GetIsInChargingStation(bool cached = true)
        {
            // For a matching or unreadable software version, the answer is false without querying
            // the charger.
            if (await WorkAroundForNewMainBoard())
            {
                return false;
            }

            return await base.GetIsInChargingStation(cached);
        }

        /// <summary>
        /// Workaround for the charger / button issue on some main boards
        /// </summary>
        private async Task<bool> WorkAroundForNewMainBoard()
        {
            var swVersion = await SendHelper.GetString("SwInfo.GetSwVersionStringAppl()", "swVersionString", MainNode);

            // A null version string is treated the same as a matching prefix.
            if (swVersion == null || swVersion.StartsWith("40.152"))
            {
                return true;
            }

            return false;
        }
    }
}
