/*
 * Exposes a G3 mower's lifetime counters. Getters read operating-data or statistic-counter values
 * through the base GetPropertyValue, keyed by the name of a CacheInclude property, and RenewCache
 * refills all eight properties from one response of each command. Writes go out as single
 * formatted commands whose success is the absence of a Failed result. Per-index battery-history
 * and search-time items are created on first request and kept in lists, inheriting this
 * component's SendHelper and cache settings. GetCounter and GetAllStatistics map a whole response
 * onto a snapshot type through SnapshotPropertyApplicator for generation G3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalveLor.Robotics.Enumerations;
using JalveLor.Robotics.MowerInterface.Extensions;
using JalveLor.Robotics.MowerInterface.Snapshot;

namespace JalveLor.Robotics.MowerInterface.G3;

public class OperatingStatistics : ComponentBase,
                                           IOperatingStatistics
{
    private const    string OperatingDataMessage           = "OperatingData.GetOperatingData()";
    private const    string StatisticCountersMessage       = "OperatingData.GetMowerStatisticCounters()";
    private const    string GetAllStatisticsMessage        = "Statistics.GetAllStatistics()";
    /// <summary>
    /// GetCounter fills {0} with the counter index, e.g. 12 gives
    /// OperatingData.GetCounter(counterId:12).
    /// </summary>
    private const    string GetCounterMessage              = "OperatingData.GetCounter(counterId:{0})";
    private const    string CompleteChargesValue           = "completecharges";
    private const    string TotalRunningTimeValue          = "totalrunningtime";
    private const    string TotalCuttingTimeValue          = "totalcuttingtime";
    private const    string TotalSearchingTimeValue        = "totalsearchingtime";
    /// <summary>
    /// Keys are matched literally against the response, so this spelling is the one the
    /// successful-docking lookup depends on.
    /// </summary>
    private const    string SuccessfulDockingValue         = "succesfulDocking";
    private const    string UnsuccessfulDockingValue       = "unsuccessfulDocking";
    private const    string MowerProductionDateValue       = "datetimeofmowerproduction";
    private const    string FatalErrorsValue               = "totalnumberoffatalerrors";
    /// <summary>
    /// The base class also receives these settings; they are kept here to hand to the
    /// battery-history and search-time items created later.
    /// </summary>
    private readonly bool   _cacheEnabled;
    private readonly TimeSpan                 _cacheExpiresAfter; 

    /// <summary>
    /// Per-index item lists; at most one item per index is ever added, because an item is created
    /// only after the lookup finds none.
    /// </summary>
    private readonly List<BatteryHistoryItem> _batteryHistoryItems = new();
    private readonly List<SearchTimeItem>     _searchTimeItems     = new();

    public OperatingStatistics(SendHelper sendHelper,
                               bool       cacheEnabled,
                               TimeSpan   expiresAfter) : base(sendHelper,
                                                               cacheEnabled,
                                                               expiresAfter)
    {
        this._cacheEnabled    = cacheEnabled;
        this._cacheExpiresAfter = expiresAfter;
    }

    /// <summary>
    /// RenewOperatingDataCache fills these, except the two docking counts, which
    /// RenewStatisticCountsCache fills; a key missing from a response stores null.
    /// </summary>
    [JalveLor.Robotics.MowerInterface.Cache.CacheInclude]
    protected ushort? CompleteChargeCount { get; set; }

    [JalveLor.Robotics.MowerInterface.Cache.CacheInclude]
    protected ushort? TotalRunningTime { get; set; }

    [JalveLor.Robotics.MowerInterface.Cache.CacheInclude]
    protected ushort? TotalCuttingTime { get; set; }

    [JalveLor.Robotics.MowerInterface.Cache.CacheInclude]
    protected ushort? TotalSearchingTime { get; set; }

    [JalveLor.Robotics.MowerInterface.Cache.CacheInclude]
    protected ushort? FatalErrorCount { get; set; }

    [JalveLor.Robotics.MowerInterface.Cache.CacheInclude]
    protected uint? UnixMowerProductionDate { get; set; }

    [JalveLor.Robotics.MowerInterface.Cache.CacheInclude]
    protected ushort? SuccessfulDockingCount { get; set; }

    [JalveLor.Robotics.MowerInterface.Cache.CacheInclude]
    protected ushort? UnsuccessfulDockingCount { get; set; }

    /// <summary>
    /// Returns the existing item for the index, or creates, stores and returns a new one, so
    /// repeated calls give the same object along with its cached values. SingleOrDefault would
    /// throw on two items with one index, which the add-only-when-missing step prevents.
    /// </summary>
    public IBatteryHistoryItem GetBatteryHistoryItem(byte index,
                                                                    bool cached = true)
    {
        var item = this._batteryHistoryItems.SingleOrDefault(i => i.Index == index);
        if (item is not null) return item;

        this._batteryHistoryItems.Add(new BatteryHistoryItem(index,
                                                                 this.SendHelper,
                                                                 this._cacheEnabled,
                                                                 this._cacheExpiresAfter));

        // Looks the index up again to return the item just added, now the only one with this
        // index.
        return this._batteryHistoryItems.Single(i => i.Index == index);
    }

    /// <summary>
    /// Same lookup-or-create pattern as GetBatteryHistoryItem, over the search-time list.
    /// </summary>
    public ISearchTimeItem GetSearchTimeItem(byte index,
                                                        bool cached = true)
    {
        var item = this._searchTimeItems.SingleOrDefault(i => i.Index == index);
        if (item is not null) return item;

        this._searchTimeItems.Add(new SearchTimeItem(index,
                                                     this.SendHelper,
                                                     this._cacheEnabled,
                                                     this._cacheExpiresAfter));

        return this._searchTimeItems.Single(i => i.Index == index);
    }

    public async Task<ushort?> GetCompleteChargesCount(bool cached = true) =>
        (ushort?) await this.GetPropertyValue(nameof(this.CompleteChargeCount),
                                              OperatingDataMessage,
                                              CompleteChargesValue,
                                              cached: cached);

    /// <summary>
    /// Sends the count as the index argument of the reset-charging-counter command;
    /// ResetCompleteChargesCount passes 0 through it. This method leaves the CompleteChargeCount
    /// property unchanged.
    /// </summary>
    public async Task<bool> SetCompleteChargesCount(ushort chargeCount)
    {
        var result = await this.SendHelper.ExecFunction($"OperatingData.ResetChargingCounter(index:{chargeCount})");
        return !result.Failed;
    }

    public async Task<bool> ResetCompleteChargesCount() => await this.SetCompleteChargesCount(0);

    public async Task<ushort?> GetTotalRunningTime(bool cached = true) =>
        (ushort?) await this.GetPropertyValue(nameof(this.TotalRunningTime),
                                              OperatingDataMessage,
                                              TotalRunningTimeValue,
                                              cached: cached);

    public async Task<ushort?> GetTotalCuttingTime(bool cached = true) =>
        (ushort?) await this.GetPropertyValue(nameof(this.TotalCuttingTime),
                                              OperatingDataMessage,
                                              TotalCuttingTimeValue,
                                              cached: cached);

    public async Task<ushort?> GetTotalSearchingTime(bool cached = true) =>
        (ushort?) await this.GetPropertyValue(nameof(this.TotalSearchingTime),
                                              OperatingDataMessage,
                                              TotalSearchingTimeValue,
                                              cached: cached);

    /// <summary>
    /// This is the only getter here that passes refreshCacheAfterCalled true. The stored uint is
    /// converted with ToDateTime, and an unknown value stays null through ?.
    /// </summary>
    public async Task<DateTime?> GetMowerProductionDate(bool cached = true)
    {
        var productionDate = (uint?) await this.GetPropertyValue(nameof(this.UnixMowerProductionDate),
                                                                 OperatingDataMessage,
                                                                 MowerProductionDateValue,
                                                                 cached: cached,
                                                                 refreshCacheAfterCalled: true);

        return productionDate?.ToDateTime();
    }

    public async Task<ushort?> GetFatalErrorCount(bool cached = true) =>
        (ushort?) await this.GetPropertyValue(nameof(this.FatalErrorCount),
                                              OperatingDataMessage,
                                              FatalErrorsValue,
                                              cached: cached);

    public async Task<ushort?> GetSuccessfulDockingCount(bool cached = true) =>
        (ushort?) await this.GetPropertyValue(nameof(this.SuccessfulDockingCount),
                                              StatisticCountersMessage,
                                              SuccessfulDockingValue,
                                              cached: cached);

    public async Task<ushort?> GetUnsuccessfulDockingCount(bool cached = true) =>
        (ushort?) await this.GetPropertyValue(nameof(this.UnsuccessfulDockingCount),
                                              StatisticCountersMessage,
                                              UnsuccessfulDockingValue,
                                              cached: cached);

    /// <summary>
    /// Sends all operating values in one command, with the production date converted by
    /// ToUnixTimeStamp. For example, running 120, cutting 100, searching 10, charging 50 and
    /// charges 30 give OperatingData.SetOperatingData(totalrunningtime:120, totalcuttingtime:100,
    /// totalsearchingtime:10, totalchargingtime:50, completecharges:30, ...). None of the cached
    /// properties is updated here.
    /// </summary>
    public async Task<bool> SetOperatingStatistics(ushort totalRunningTime,
                                                   ushort totalCuttingTime,
                                                   ushort totalSearchingTime,
                                                   ushort totalChargingTime,
                                                   ushort completeCharges,
                                                   DateTime   mowerProductionDate,
                                                   ushort     fatalErrorCount)
    {
        var prodTimeStamp = mowerProductionDate.ToUnixTimeStamp();

        var command = $"OperatingData.SetOperatingData(" +
                      $"totalrunningtime:{totalRunningTime}, " +
                      $"totalcuttingtime:{totalCuttingTime}, " +
                      $"totalsearchingtime:{totalSearchingTime}, " +
                      $"totalchargingtime:{totalChargingTime}, " +
                      $"completecharges:{completeCharges}, " +
                      $"datetimeofmowerproduction:{prodTimeStamp}, " +
                      $"totalnumberoffatalerrors:{fatalErrorCount})";

        var result = await this.SendHelper.ExecFunction(command);
        return !result.Failed;
    }

    /// <summary>
    /// Returns null when the command result is flagged Failed; otherwise SnapshotPropertyApplicator
    /// builds a MowerCounter from the result for G3.
    /// </summary>
    public async Task<MowerCounter> GetCounter(ushort index)
    {
        var result = await this.SendHelper.ExecFunction(string.Format(GetCounterMessage, index));
        return result.Failed ? null : SnapshotPropertyApplicator.Applicator<MowerCounter>(result, Generation.G3);
    }

    /// <summary>
    /// Same pattern as GetCounter, building a MowerCompleteStatistics from the full statistics
    /// response.
    /// </summary>
    public async Task<MowerCompleteStatistics> GetAllStatistics()
    {
        var result = await this.SendHelper.ExecFunction(GetAllStatisticsMessage);

        return result.Failed ? null : SnapshotPropertyApplicator.Applicator<MowerCompleteStatistics>(result,
                                                                                                     Generation.G3);
    }

    /// <summary>
    /// Renews operating data first, then the statistic counters; each step issues one GetAll
    /// request.
    /// </summary>
    public override async Task RenewCache()
    {
        await this.RenewOperatingDataCache();
        await this.RenewStatisticCountsCache();
    }

    /// <summary>
    /// Every field is assigned on each renewal: present keys are parsed with Convert.ToUInt16, or
    /// ToUInt32 for the production date, and missing keys store null. A value that is not a number
    /// or exceeds the type's range makes Convert throw, leaving the later fields of this pass
    /// unassigned.
    /// </summary>
    private async Task RenewOperatingDataCache()
    {
        var response = await this.SendHelper.GetAll(OperatingDataMessage);

        if (response.TryGetValue(CompleteChargesValue, out ResponseValue chargeCount)) this.CompleteChargeCount = Convert.ToUInt16(chargeCount.Value);
        else this.CompleteChargeCount                                                                           = null;

        if (response.TryGetValue(TotalRunningTimeValue, out ResponseValue totalRunningTime)) this.TotalRunningTime = Convert.ToUInt16(totalRunningTime.Value);
        else this.TotalRunningTime                                                                                 = null;

        if (response.TryGetValue(TotalCuttingTimeValue, out ResponseValue totalCuttingTime)) this.TotalCuttingTime = Convert.ToUInt16(totalCuttingTime.Value);
        else this.TotalCuttingTime                                                                                 = null;

        if (response.TryGetValue(TotalSearchingTimeValue, out ResponseValue totalSearchingTime)) this.TotalSearchingTime = Convert.ToUInt16(totalSearchingTime.Value);
        else this.TotalSearchingTime                                                                                     = null;

        if (response.TryGetValue(MowerProductionDateValue, out ResponseValue productionTime)) this.UnixMowerProductionDate = Convert.ToUInt32(productionTime.Value);
        else this.UnixMowerProductionDate                                                                                  = null;

        if (response.TryGetValue(FatalErrorsValue, out ResponseValue fatalErrors)) this.FatalErrorCount = Convert.ToUInt16(fatalErrors.Value);
        else this.FatalErrorCount                                                                       = null;
    }

    /// <summary>
    /// Same pattern for the two docking counters from the statistic-counters command.
    /// </summary>
    private async Task RenewStatisticCountsCache()
    {
        var response = await this.SendHelper.GetAll(StatisticCountersMessage);

        if (response.TryGetValue(SuccessfulDockingValue, out ResponseValue successfulDocking)) this.SuccessfulDockingCount = Convert.ToUInt16(successfulDocking.Value);
        else this.SuccessfulDockingCount                                                                                    = null;

        if (response.TryGetValue(UnsuccessfulDockingValue, out ResponseValue unsuccessfulDocking)) this.UnsuccessfulDockingCount = Convert.ToUInt16(unsuccessfulDocking.Value);
        else this.UnsuccessfulDockingCount                                                                                      = null;
    }
}
