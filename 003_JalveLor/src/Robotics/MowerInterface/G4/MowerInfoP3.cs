/*
 * Reads the mower state the base class builds, then adds the Folded flag, taken from the deck
 * sensor's lifted reply. Components that get GetMowerState as a delegate see this flag, because
 * the method is overridden virtually.
 */
using System;
using System.Threading.Tasks;
using NLog;

namespace JalveLor.Robotics.MowerInterface.G4;

public class MowerInfoP3 : MowerInfo
{
    private const string FoldingSensorIsFoldedMessage = "DeckSensorRaw.IsLifted()";
    private const string FoldingSensorIsFoldedValue = "lifted";

    /// <summary>
    /// Passes null for the three node arguments that the base constructor takes after the RTK node.
    /// </summary>
    public MowerInfoP3(SendHelper sendHelper, MowerNode mainNode, MowerNode mainInstallerNode, MowerNode bmsNode, MowerNode comboardNode, System.Collections.Generic.IEnumerable<MowerNode> motorControlNodes, System.Collections.Generic.IEnumerable<MowerNode> magneticSensorNodes, System.Collections.Generic.IEnumerable<MowerNode> loopSensorNodes, System.Collections.Generic.IEnumerable<MowerNode> cuttingDiskNodes, MowerNode hmiNode, MowerNode ultrasonicNode, MowerNode bluetoothNode, MowerNode cuttingDeckNode, MowerNode rtkMowerNode, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, mainNode, mainInstallerNode, bmsNode, comboardNode, motorControlNodes, magneticSensorNodes, loopSensorNodes, cuttingDiskNodes, hmiNode, ultrasonicNode, bluetoothNode, cuttingDeckNode, rtkMowerNode, null, null, null, cacheEnabled, expiresAfter)
    {
    }

    public override async Task<MowerState> GetMowerState()
    {
        var mowerState = await base.GetMowerState();
        var folded = await SendHelper.GetNullableBoolean(FoldingSensorIsFoldedMessage, FoldingSensorIsFoldedValue);
        // A null reply, meaning no usable value, is reported as not folded rather than left
        // unknown.
        mowerState.Folded = folded ?? false;

        return mowerState;
    }
}
