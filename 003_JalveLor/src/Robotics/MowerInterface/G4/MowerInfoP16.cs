/*
 * Reads the mower state the base class builds, then sets its Locked flag from an extra query to
 * the mower asking whether a local operator is logged in. Components that get GetMowerState as a
 * delegate see this flag, because the method is overridden virtually.
 */
using System;
using System.Threading.Tasks;
using NLog;

namespace JalveLor.Robotics.MowerInterface.G4;

public class MowerInfoP16 : MowerInfo
{
    private const string LocalOperatorLoggedInMessage = "Authentication.IsLocalOperatorLoggedIn()";
    private const string LocalOperatorLoggedInValue = "localOperatorLoggedIn";
    /// <summary>
    /// Passes null for the three node arguments that the base constructor takes after the RTK node.
    /// </summary>
    public MowerInfoP16(SendHelper sendHelper, MowerNode mainNode, MowerNode mainInstallerNode, MowerNode bmsNode, MowerNode comboardNode, System.Collections.Generic.IEnumerable<MowerNode> motorControlNodes, System.Collections.Generic.IEnumerable<MowerNode> magneticSensorNodes, System.Collections.Generic.IEnumerable<MowerNode> loopSensorNodes, System.Collections.Generic.IEnumerable<MowerNode> cuttingDiskNodes, MowerNode hmiNode, MowerNode ultrasonicNode, MowerNode bluetoothNode, MowerNode cuttingDeckNode, MowerNode rtkMowerNode, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, mainNode, mainInstallerNode, bmsNode, comboardNode, motorControlNodes, magneticSensorNodes, loopSensorNodes, cuttingDiskNodes, hmiNode, ultrasonicNode, bluetoothNode, cuttingDeckNode, rtkMowerNode, null, null, null, cacheEnabled, expiresAfter)
    {
    }

    public override async Task<MowerState> GetMowerState()
    {
        var mowerState = await base.GetMowerState();
        var localOperatorLoggedIn = await SendHelper.GetNullableBoolean(LocalOperatorLoggedInMessage, LocalOperatorLoggedInValue);
        // The lifted negation maps a reply of false to Locked true and true to false. A null reply
        // stays null and falls back to false, so an unknown login state counts as not locked.
        mowerState.Locked = !localOperatorLoggedIn ?? false;

        return mowerState;
    }
}
