/*
 * Statistics variant whose charge-cycle reset sends the battery reset command to the motor control
 * node given at construction. It reports success when the command did not fail; the cache flag and
 * expiry do not reach the base class.
 */
using System;
using System.Threading.Tasks;
using TimeSpan = System.TimeSpan;

namespace JalveLor.Robotics.MowerInterface.G4;

public class OperatingStatisticsP2Z : OperatingStatistics
{
    private const string ResetChargeCyclesMessage = "BatteryImplG3.ResetBatteryNbrChargingCycles()";

    private readonly MowerNode _motorControlNode;

    public OperatingStatisticsP2Z(MowerNode motorControlNode, SendHelper sendHelper,
        bool cacheEnabled, TimeSpan expiresAfter)
        : base(sendHelper)
    {
        _motorControlNode = motorControlNode;
    }

    public override async Task<bool> ResetCompleteChargesCount()
    {
        return !(await SendHelper.ExecFunction(ResetChargeCyclesMessage, _motorControlNode)).Failed;
    }
}
