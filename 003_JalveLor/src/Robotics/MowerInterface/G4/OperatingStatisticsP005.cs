/*
 * Statistics variant whose charge-cycle reset sends the battery reset command to the main node
 * given at construction. It reports success when the command did not fail; the cache flag and
 * expiry do not reach the base class.
 */
using System;
using System.Threading.Tasks;
using TimeSpan = System.TimeSpan;

namespace JalveLor.Robotics.MowerInterface.G4;

public class OperatingStatisticsP005 : OperatingStatistics
{
    private const string ResetChargeCyclesMessage = "BatteryImplG3.ResetBatteryNbrChargingCycles()";

    private readonly MowerNode _mainNode;

    public OperatingStatisticsP005(MowerNode mainNode, SendHelper sendHelper,
        bool cacheEnabled, TimeSpan expiresAfter)
        : base(sendHelper)
    {
        _mainNode = mainNode;
    }

    public override async Task<bool> ResetCompleteChargesCount()
    {
        return !(await SendHelper.ExecFunction(ResetChargeCyclesMessage, _mainNode)).Failed;
    }
}
