/*
 * Reads charger state and battery measurements, runs a charger current test, and reports whether
 * resistance testing and the charging system itself are available.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface;

public interface IChargingSystem
{
    /// <summary>
    /// Unlike the single-value getters below, the history read takes no cached flag.
    /// </summary>
    public Task<List<ChargingResistanceHistoryItem>> GetChargingResistanceHistoryItems();

    public Task<float?> GetBatteryVoltage(bool cached = true);
    public Task<int?> GetBatteryCurrent(bool cached = true);
    public Task<HeatDetectorState> GetState(bool cached = true);
    public Task<bool?> GetEnabled(bool cached = true);
    public Task<bool?> GetPowerConnected(bool cached = true);
    public Task<bool> RunChargerCurrentTest();
    /// <summary>
    /// Both availability checks return plain bools rather than nullable ones.
    /// </summary>
    public Task<bool> GetResistanceTestAvailable();
    public Task<bool> GetIsAvailable();
}
