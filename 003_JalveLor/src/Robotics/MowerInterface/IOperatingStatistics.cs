using System;
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
/// Statistics getters return null when the value could not be read; the time totals are ushort, so
/// at most 65535 seconds, about 18.2 hours.
/// </summary>
public interface IOperatingStatistics
{
    /// <summary>
    ///     Gets the (non-discrete!) battery charge, specified by item.
    /// </summary>
    /// <returns>The charge percentage, as a floating point between 0 and 100</returns>
    public IBatteryHistoryItem GetBatteryHistoryItem(byte index, bool cached = true);

    /// <summary>
    ///     Gets search time, in seconds, associated with a specific search angle.
    /// </summary>
    /// <returns>The search time for the index</returns>
    public ISearchTimeItem GetSearchTimeItem(byte index, bool cached = true);

    /// <summary>
    ///     Gets the complete charge count, used to calculate the charging cycles.
    /// </summary>
    /// <returns>The complete charges count</returns>
    public Task<ushort?> GetCompleteChargesCount(bool cached = true);

    /// <summary>
    ///     Sets the complete charge count.
    /// </summary>
    public Task<bool> SetCompleteChargesCount(ushort chargeCount);

    /// <summary>
    ///     Resets the complete charge count.
    /// </summary>
    public Task<bool> ResetCompleteChargesCount();

    /// <summary>
    ///     Gets the total running time, as specified in seconds
    /// </summary>
    public Task<ushort?> GetTotalRunningTime(bool cached = true);

    /// <summary>
    ///     Gets the total cutting time, as specified in seconds
    /// </summary>
    public Task<ushort?> GetTotalCuttingTime(bool cached = true);

    /// <summary>
    ///     Gets the total searching time, as specified in seconds
    /// </summary>
    public Task<ushort?> GetTotalSearchingTime(bool cached = true);

    /// <summary>
    ///     Gets the successful docking count, since last reset
    /// </summary>
    public Task<ushort?> GetSuccessfulDockingCount(bool cached = true);

    /// <summary>
    ///     Gets the unsuccessful docking count, since last reset
    /// </summary>
    public Task<ushort?> GetUnsuccessfulDockingCount(bool cached = true);

    /// <summary>
    ///     Gets the production date of the mower
    /// </summary>
    public Task<DateTime?> GetMowerProductionDate(bool cached = true);

    /// <summary>
    ///     Gets the fatal error count
    /// </summary>
    public Task<ushort?> GetFatalErrorCount(bool cached = true);

    /// <summary>
    ///     Set all operating statistics at once
    /// </summary>
    public Task<bool> SetOperatingStatistics(ushort totalRunningTime, ushort totalCuttingTime,
        ushort totalSearchingTime, ushort totalChargingTime, ushort completeCharges, DateTime mowerProductionDate,
        ushort fatalErrorCount);

    /// <summary>
    ///     Gets a counter (with index) that is general purpose counter used for internal purposes.
    /// </summary>
    public Task<MowerCounter> GetCounter(ushort index);

    /// <summary>
    ///     Gets the all statistics in one API call.
    /// </summary>
    /// <returns>Task&lt;MowerCompleteStatistics&gt;.</returns>
    public Task<MowerCompleteStatistics> GetAllStatistics();
}
