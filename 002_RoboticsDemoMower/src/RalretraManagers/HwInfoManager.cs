/*
 * Answers the HwInfo GetBoardType request with the linked node's board type, converted to the
 * parser's value type, and declines every other request.
 */
using System.Diagnostics.CodeAnalysis;
using Robotics.DemoMower.Models;
using JalveLor.RalretraParser;

namespace Robotics.DemoMower.RalretraManagers;

public class HwInfoManager : RalretraManagerBase
{
    public HwInfoManager(DemoMower demoMower) : base(demoMower)
    {
    }

    protected override bool HandleRequest(NodeLink nodeLink, RalretraElement request, [NotNullWhen(true)] out RalretraElement? response)
    {
        if (request.Family != "HwInfo")
        {
            response = null;
            return false;
        }

        if (request.Command == "GetBoardType")
        {
            // A node without a board type reports RoboticsVersion.Zero instead of failing the
            // request.
            var boardType = nodeLink.Node.BoardType ?? RoboticsVersion.Zero;
            return MapResponse(request, out response, "boardType", boardType.ConvertToRalretraType());
        }

        response = null;
        return false;
    }
}
