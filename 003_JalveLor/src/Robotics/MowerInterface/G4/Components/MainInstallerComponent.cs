/*
 * Main installer board, which MainBoardComponent uses as the fallback source for identity queries.
 */
using System;

namespace JalveLor.Robotics.MowerInterface.G4.Components;

public class MainInstallerComponent : ComponentBoardBase
{
    public MainInstallerComponent(MowerNode mainInstallerNode, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(
        mainInstallerNode,
        sendHelper
    )
    {
    }
}
