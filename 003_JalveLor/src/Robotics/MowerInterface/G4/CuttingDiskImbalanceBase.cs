/*
 * Runs a blade imbalance measurement on a mower node and turns each disk's answer into a
 * CuttingDiskImbalance entry. The public entry point sends a start command, grouped or ungrouped.
 * It then polls the pending status every 500 ms until the node replies false, and queries one
 * result per pair in the position-to-index map. Derived motor classes use the protected helpers to
 * clear old imbalance data, play the start-cutting sound and check whether the grouped start
 * command can run, before they call the entry point.
 */
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// Subclasses choose the node and group to pass in; this class declares no instance fields of
    /// its own.
    /// </summary>
    public abstract class CuttingDiskImbalanceBase : NoCacheComponentBase
    {
        // Static
        private const string PlayWarningSoundMessage = "Sound.SetSoundType(soundType:SOUND_START_CUTTING)";
        private const string IsMeasurementPendingMessage = "ImbalancedBladeDetector.IsMeasurementPending()";
        private const string StartMeasurementMessage = "ImbalancedBladeDetector.StartMeasurement()";
        private const string StartMeasurementGroupMessage = "ImbalancedBladeDetector.StartMeasurement(group:{0})";
        private const string GetImbalanceTestResultMessage = "ImbalancedBladeDetector.GetImbalanceTestResult(index:{0})";
        /// <summary>
        /// Grouped messages take the group as the first placeholder, so group A and index 2 give
        /// ImbalancedBladeDetector.GetImbalanceTestResult(group:A, index:2).
        /// </summary>
        private const string GetImbalanceTestResultGroupMessage = "ImbalancedBladeDetector.GetImbalanceTestResult(group:{0}, index:{1})";
        private const string ClearImbalanceMessage = "ImbalancedBladeDetector.ClearImbalance()";

        /// <summary>
        /// Value names read from the replies; the pending flag is read from the value named status.
        /// </summary>
        private const string BladeBalancedMeasurementPendingValue = "status";
        private const string MinorImbalanceValue = "minorImbalance";
        private const string MajorImbalanceValue = "majorImbalance";

        public CuttingDiskImbalanceBase(SendHelper sendHelper) : base(sendHelper)
        {
        }

        /// <summary>
        /// Returns an empty list when the map is null or the start command fails, and otherwise one
        /// entry per map pair. The group picks the start command and is passed on so the result
        /// queries use the same message form.
        /// </summary>
        public async Task<List<CuttingDiskImbalance>> GetCuttingDiskImbalanceMeasurement(MowerNode node, string group,
            Dictionary<CuttingDiskPosition, int> positionToIndex, CancellationToken cancellationToken)
        {
            var results = new List<CuttingDiskImbalance>();

            // No command is sent to the node when there is no map to report on.
            if (positionToIndex == null)
            {
                return results;
            }

            if (group != null)
            {
                if (await StartMeasureGroup(node, group))
                {
                    // Results are read only after polling ends, so they come from the measurement
                    // that was just started.
                    await CheckIsMeasurementPending(node, cancellationToken);

                    results.AddRange(await GetImbalanceResults(node, group, positionToIndex));
                }
            }
            else
            {
                if (await StartMeasure(node))
                {
                    await CheckIsMeasurementPending(node, cancellationToken);

                    // Group is null in this branch, so the result queries use the index-only
                    // message.
                    results.AddRange(await GetImbalanceResults(node, group, positionToIndex));
                }
            }

            return results;
        }

        protected async Task PlayWarningSound(MowerNode node)
        {
            await SendHelper.ExecFunction(PlayWarningSoundMessage, node, 500);
        }

        /// <summary>
        /// Only asks the send helper whether the grouped start command, formatted with this group,
        /// can run on the node; it does not start a measurement.
        /// </summary>
        protected bool IsGroupAvailable(IMowerNode node, string group)
        {
            return SendHelper.CanExecuteCommand(string.Format(StartMeasurementGroupMessage, group), node);
        }

        protected async Task<bool> ClearImbalance(IMowerNode node)
        {
            var clearImbalanceResult = await SendHelper.ExecFunction(ClearImbalanceMessage, node);
            return !clearImbalanceResult.Failed;
        }

        private async Task<bool> StartMeasureGroup(IMowerNode node, string group)
        {
            var result = await SendHelper.ExecFunction(string.Format(StartMeasurementGroupMessage, group), node);
            return !result.Failed;
        }

        private async Task<bool> StartMeasure(IMowerNode node)
        {
            var result = await SendHelper.ExecFunction(StartMeasurementMessage, node);
            return !result.Failed;
        }

        /// <summary>
        /// Keeps looping while the reply is true or null and stops only on false. The 500 ms delay
        /// also runs after the final read, so the method returns at least 500 ms after the last
        /// check. Cancelling the token makes Task.Delay throw, and that is the only way out if the
        /// node never replies false.
        /// </summary>
        private async Task CheckIsMeasurementPending(IMowerNode node, CancellationToken cancellationToken)
        {
            var finished = false;

            while (!finished)
            {
                var isMeasurementPending = await GetIsMeasurementPending(node);
                finished = isMeasurementPending == false;
                await Task.Delay(500, cancellationToken);
            }
        }

        private async Task<bool?> GetIsMeasurementPending(IMowerNode node)
        {
            return await SendHelper.Get<bool?>(IsMeasurementPendingMessage, BladeBalancedMeasurementPendingValue,
                node);
        }

        private async Task<List<CuttingDiskImbalance>> GetImbalanceResults(IMowerNode node, string group,
            Dictionary<CuttingDiskPosition, int> positionToIndexDictionary)
        {
            // Capacity 4 is only a starting size, and the list grows for larger maps. Entries
            // follow the dictionary's enumeration order, and each index is queried in turn.
            var results = new List<CuttingDiskImbalance>(4);

            foreach (var (position, index) in positionToIndexDictionary)
            {
                var imbalance = await GetImbalanceResult(node, index, group);
                results.Add(new CuttingDiskImbalance(position, imbalance));
            }

            return results;
        }

        private async Task<BladeMotorBalanced> GetImbalanceResult(IMowerNode node, int index, string group)
        {
            string message;
            if (group != null)
            {
                message = string.Format(GetImbalanceTestResultGroupMessage, group, index);
            }
            else
            {
                message = string.Format(GetImbalanceTestResultMessage, index);
            }
            
            // Two separate queries send the same result message and read the minor and major flags
            // in turn.
            var minorImbalance = await SendHelper.Get<bool?>(message, MinorImbalanceValue, node);
            var majorImbalance = await SendHelper.Get<bool?>(message, MajorImbalanceValue, node);

            // If either flag is missing the result is NotAvailable. Otherwise minor=false with
            // major=true gives NotBalanced, and only both false gives Balanced.
            if (!minorImbalance.HasValue || !majorImbalance.HasValue)
            {
                return BladeMotorBalanced.NotAvailable;
            }

            return minorImbalance.Value || majorImbalance.Value ? BladeMotorBalanced.NotBalanced : BladeMotorBalanced.Balanced;
        }
    }
}
