/*
 * Reads heat-detector and charger state as typed values out of named reply fields, and drives a
 * charger current test. Most commands go through SendHelper without a node argument; only the
 * board-type and hardware-revision checks in GetResistanceTestAvailable go to the
 * battery-management node given at construction. RunChargerCurrentTest repeats a prevent-charging
 * command until a battery current reading of zero or below comes back. Only then does it start the
 * test.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Extensions;
using JalveLor.Robotics.MowerInterface.Models;
// ReSharper disable InconsistentNaming

namespace JalveLor.Robotics.MowerInterface.G4
{
    internal class ChargingSystem :
        NoCacheComponentBase,
        IChargingSystem
    {
        /// <summary>
        /// May be null, in which case GetResistanceTestAvailable reports false without sending
        /// anything.
        /// </summary>
        private readonly MowerNode _bmsNode;

        private const string GetHeatDetectorHistoryLengthMessage = "HeatDetector.GetHistoryLength()";
        private const string GetHistoryPostMessage = "HeatDetector.GetHistoryPost(index:{0})";
        private const string BatteryCurrentMessage = "HeatDetector.GetBatteryCurrent()";
        private const string ChargerCurrentTestMessage = "HeatDetector.RunChargerCurrentTest()";
        private const string PreventChargingMessage = "Charger.PreventCharging()";
        private const string HeatDetectorStateMessage = "HeatDetector.GetState()";
        private const string ChargingEnabledMessage = "Charger.IsChargingEnabled()";
        private const string ChargingPowerConnectedMessage = "Charger.IsChargingPowerConnected()";
        private const string GetVoltageMessage = "HeatDetector.GetBatteryVoltage()";
        private const string GetRevisionMessage = "HwInfo.GetHardwareRevision()";
        private const string GetBoardTypeMessage = "HwInfo.GetBoardType()";

        private const string HistoryLengthValue = "historyLength";
        private const string HistoryDataValue = "data";
        private const string HistoryTimestampValue = "timestamp";
        private const string BatteryCurrentValue = "batteryCurrent";
        private const string HeatDetectorStateValue = "state";
        private const string ChargingEnabledValue = "isChargingEnabled";
        private const string ChargingPowerConnectedValue = "isChargingPowerConnected";
        private const string VoltageValue = "batteryVoltage";
        private const string RevisionValue = "hardwareRevision";
        private const string BoardTypeValue = "boardType";

        public ChargingSystem(SendHelper sendHelper, MowerNode bmsNode) : base(sendHelper)
        {
            _bmsNode = bmsNode;
        }

        public async Task<List<ChargingResistanceHistoryItem>> GetChargingResistanceHistoryItems()
        {
            var chargingResistanceHistoryItems = new List<ChargingResistanceHistoryItem>();
            // Entries are then fetched with one command per index from 0 up to this count minus
            // one, so a count of zero or below yields an empty list.
            var numberOfItems = await SendHelper.Get<int>(GetHeatDetectorHistoryLengthMessage, HistoryLengthValue);

            for (var i = 0; i < numberOfItems; i++)
            {
                // GetAll returns every field of the reply, so data and timestamp come from one
                // round trip per entry.
                var responseValues =
                    await SendHelper.GetAll(string.Format(GetHistoryPostMessage, i));

                var chargingResistanceHistoryItem = new ChargingResistanceHistoryItem();

                // Set only when the reply value is boxed exactly as ushort (uint for the timestamp
                // below); any other type leaves the item's default in place instead of throwing.
                if (responseValues[HistoryDataValue].TypedValue is ushort resistance)
                {
                    chargingResistanceHistoryItem.Resistance = resistance;
                }

                if (responseValues[HistoryTimestampValue].TypedValue is uint timestamp)
                {
                    chargingResistanceHistoryItem.Timestamp = timestamp.ToDateTime();
                }

                chargingResistanceHistoryItems.Add(chargingResistanceHistoryItem);
            }

            return chargingResistanceHistoryItems;
        }

        public async Task<bool> GetResistanceTestAvailable()
        {
            if (_bmsNode == null)
            {
                return false;
            }

            var boardType = await SendHelper.Get<Version>(GetBoardTypeMessage, BoardTypeValue, _bmsNode);
            // Version equality compares all four components, so this matches only exactly 30.3
            // with no build or revision part. Only this board is checked for revision: revision 10
            // returns false, while 11 goes on to the history check.
            if (boardType == new Version(30, 3))
            {
                var hardwareRevision = await SendHelper.Get<int>(GetRevisionMessage, RevisionValue, _bmsNode);
                if (hardwareRevision < 11)
                {
                    return false;
                }
            }

            // Available means the history-length query returns a value; the count itself is not
            // checked, so zero entries still counts as available.
            return await SendHelper.Get<int?>(GetHeatDetectorHistoryLengthMessage, HistoryLengthValue) != null;
        }

        public async Task<bool> GetIsAvailable()
        {
            // Availability is judged by whether a battery current reading comes back at all, not
            // by its value.
            int? value = await SendHelper.Get<int?>(BatteryCurrentMessage, BatteryCurrentValue);
            return value != null;
        }

        public async Task<int?> GetBatteryCurrent(bool cached = true)
        {
            return await SendHelper.Get<int?>(BatteryCurrentMessage, BatteryCurrentValue);
        }

        public async Task<float?> GetBatteryVoltage(bool cached = true)
        {
            int? value = await SendHelper.Get<int?>(GetVoltageMessage, VoltageValue);

            if (value == null)
            {
                return null;
            }
            
            // The integer reply is divided by 1000, e.g. 18250 becomes 18.25f.
            return value.Value / 1000.0f;
        }

        public async Task<HeatDetectorState> GetState(bool cached = true)
        {
            ushort? value = await SendHelper.Get<ushort?>(HeatDetectorStateMessage, HeatDetectorStateValue);

            if (value == null)
            {
                // A missing reply maps to Unknown; any other number is cast directly, including
                // numbers with no named member.
                return HeatDetectorState.Unknown;
            }

            return (HeatDetectorState) value;
        }

        public async Task<bool?> GetEnabled(bool cached = true)
        {
            return await SendHelper.Get<bool?>(ChargingEnabledMessage, ChargingEnabledValue);
        }

        public async Task<bool?> GetPowerConnected(bool cached = true)
        {
            return await SendHelper.Get<bool?>(ChargingPowerConnectedMessage,
                ChargingPowerConnectedValue);
        }

        public async Task<bool> RunChargerCurrentTest()
        {
            // Starting at 1 forces at least one prevent-charging pass before the test.
            int chargingCurrent = 1;
            // The deadline is checked at the top of each pass; with one-second delays that allows
            // about five passes, less whatever time the commands themselves take.
            var timeoutDateTime = DateTime.Now.AddSeconds(5);
            while (chargingCurrent > 0)
            {
                if (DateTime.Now > timeoutDateTime)
                {
                    return false;
                }

                // PreventCharging is resent on every pass, not just once; a failed send aborts the
                // whole test.
                var preventChargingResult = await SendHelper.ExecFunction(PreventChargingMessage);
                if (preventChargingResult.Failed)
                {
                    return false;
                }

                // A null reading counts as 1, so an unanswered query keeps the loop waiting rather
                // than letting the test start. Any value of 0 or below ends the loop.
                chargingCurrent = await GetBatteryCurrent(false) ?? 1;
                // The delay runs even after a zero reading, so a zero on the first pass still
                // costs one second before the test starts.
                await Task.Delay(1000);
            }

            // The result reflects only whether the test command was accepted, not the outcome of
            // the test.
            var runTestResult = await SendHelper.ExecFunction(ChargerCurrentTestMessage);
            if (runTestResult.Failed)
            {
                return false;
            }

            return true;
        }
    }
}
