/*
 * Reads and writes G4 operating statistics through SendHelper. Running, cutting and searching
 * times are each read from a Statistics.GetAllStatistics reply and converted from seconds to
 * rounded hours, while SetOperatingStatistics converts hours back to seconds. GetCounter and
 * GetAllStatistics map raw replies through SnapshotPropertyApplicator and return null when the
 * command fails. Five getters return null without contacting the mower, and setting or resetting
 * the charge count throws unless a subclass overrides the reset.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Snapshot;
using TimeSpan = System.TimeSpan;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    ///     Represents statistics about mower operations.
    /// </summary>
    public class OperatingStatistics : NoCacheComponentBase, IOperatingStatistics
    {
        /// <summary>
        /// Every statistics getter sends this same command and picks a different named value from
        /// its reply.
        /// </summary>
        private const string StatisticsMessage = "Statistics.GetAllStatistics()";
        private const string GetCounterMessage = "Counter.GetCounter(counterId:{0})";
        /// <summary>
        /// Placeholders 0 to 5 follow the order of this format string, which differs from the
        /// parameter order of SetOperatingStatistics; the last two are always sent as 0.
        /// </summary>
        private const string SetStatisticsMessage = "Statistics.SetAllStatistics(totalRunningTime:{0}, totalCuttingTime:{1}, totalChargingTime:{2}, totalSearchingTime:{3}, numberOfCollisions:{4}, cuttingBladeUsageTime:{5})";
        private const string ChargeCyclesValue = "numberOfChargingCycles";
        private const string RunningTimeValue = "totalRunningTime";
        private const string CuttingTimeValue = "totalCuttingTime";
        private const string SearchingTimeValue = "totalSearchingTime";

        /// <param name="sendHelper"></param>
        public OperatingStatistics(SendHelper sendHelper) : base(sendHelper)
        {
        }

        /// <inheritdoc />
        public IBatteryHistoryItem GetBatteryHistoryItem(byte index, bool cached = true)
        {
            // A new item is built on each call, and no query is sent here.
            return new BatteryHistoryItem(index, SendHelper);
        }

        /// <inheritdoc />
        public ISearchTimeItem GetSearchTimeItem(byte index, bool cached = true)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public async Task<ushort?> GetCompleteChargesCount(bool cached = true)
        {
            return await SendHelper.Get<ushort?>(StatisticsMessage, ChargeCyclesValue);
        }

        /// <inheritdoc />
        public Task<bool> SetCompleteChargesCount(ushort chargeCount)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public virtual Task<bool> ResetCompleteChargesCount()
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public async Task<ushort?> GetTotalRunningTime(bool cached = true)
        {
            var value = await SendHelper.Get<uint?>(StatisticsMessage, RunningTimeValue);
            // Null and zero pass through unchanged, so a missing value stays null and zero skips
            // the rounding.
            if (value is null or 0) return (ushort?)value;
            // Converts seconds to hours using Math.Round's default rounding, which sends midpoints
            // to the even number: 5400 s gives 1.5, which rounds to 2, and 9000 s gives 2.5, which
            // also rounds to 2. Convert.ToUInt16 throws OverflowException when the result exceeds
            // 65535 hours.
            return Convert.ToUInt16(Math.Round(value.Value / 3600d));
        }

        /// <inheritdoc />
        public async Task<ushort?> GetTotalCuttingTime(bool cached = true)
        {
            var value = await SendHelper.Get<uint?>(StatisticsMessage, CuttingTimeValue);
            if (value is null or 0) return (ushort?)value;
            return Convert.ToUInt16(Math.Round(value.Value / 3600d));
        }

        /// <inheritdoc />
        public async Task<ushort?> GetTotalSearchingTime(bool cached = true)
        {
            var value = await SendHelper.Get<uint?>(StatisticsMessage, SearchingTimeValue);
            if (value is null or 0) return (ushort?)value;
            return Convert.ToUInt16(Math.Round(value.Value / 3600d));
        }

        /// <inheritdoc />
        public Task<ushort?> GetSuccessfulDockingCount(bool cached = true)
        {
            // No G4 command is sent; null is returned directly.
            return Task.FromResult(default(ushort?));
        }

        /// <inheritdoc />
        public Task<ushort?> GetUnsuccessfulDockingCount(bool cached = true)
        {
            return Task.FromResult(default(ushort?));
        }

        /// <inheritdoc />
        public Task<DateTime?> GetMowerProductionDate(bool cached = true)
        {
            return Task.FromResult(default(DateTime?));
        }

        /// <inheritdoc />
        public Task<ushort?> GetFatalErrorCount(bool cached = true)
        {
            return Task.FromResult(default(ushort?));
        }

        /// <inheritdoc />
        public Task<ushort?> GetPeriodTime(bool cached = true)
        {
            return Task.FromResult(default(ushort?));
        }

        /// <inheritdoc />
        public async Task<bool> SetOperatingStatistics(ushort totalRunningTime, ushort totalCuttingTime, ushort totalSearchingTime, ushort totalChargingTime, ushort completeCharges, DateTime mowerProductionDate, ushort fatalErrorCount)
        {
            // Hours are multiplied by 3600 in int arithmetic, so 2 hours become 7200, and even
            // 65535 hours fits in an int. totalChargingTime fills the third placeholder and
            // totalSearchingTime the fourth. completeCharges, mowerProductionDate and
            // fatalErrorCount are not sent.
            var message = string.Format(SetStatisticsMessage, totalRunningTime * 3600,
                totalCuttingTime * 3600, totalChargingTime * 3600, totalSearchingTime * 3600, 0, 0);
            var response = await SendHelper.ExecFunction(message);
            // Success means only that the command did not report failure.
            return !response.Failed;
        }

        /// <inheritdoc />
        public async Task<MowerCounter> GetCounter(ushort index)
        {
            var response = await SendHelper.ExecFunction(string.Format(GetCounterMessage, index));
            // A failed command yields null instead of a partly filled counter.
            return response.Failed ? null : SnapshotPropertyApplicator.Applicator<MowerCounter>(response, JalveLor.Robotics.Enumerations.Generation.G4);
        }

        /// <inheritdoc />
        public async Task<MowerCompleteStatistics> GetAllStatistics()
        {
            var response = await SendHelper.ExecFunction(StatisticsMessage);
            return response.Failed ? null : SnapshotPropertyApplicator.Applicator<MowerCompleteStatistics>(response, JalveLor.Robotics.Enumerations.Generation.G4);
        }
    }
}
