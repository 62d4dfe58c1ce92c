/*
 * Handles the SystemRestart NormalRestart command by triggering a disconnect and clearing the
 * model's NewSwInstalled flag, then replies with an empty response set. It does not derive from
 * RalretraManagerBase, so it needs no link lookup.
 */
using System.Diagnostics.CodeAnalysis;
using JalveLor.RalretraParser;

namespace Robotics.DemoMower.RalretraManagers;

public class SystemRestartManager : IRalretraManager
{
    private DemoMower _demoMower;

    public SystemRestartManager(DemoMower demoMower)
    {
        _demoMower = demoMower;    
    }
    public bool TryHandleRequest(RalretraElement request, [NotNullWhen(true)] out RalretraResponses? response)
    {
        if (request.Family != "SystemRestart")
        {
            response = null;
            return false;
        }

        if (request.Command == "NormalRestart")
        {
            _demoMower.TriggerDisconnect();
            _demoMower.MowerModel.Firmware.NewSwInstalled = false;
            // The request counts as handled even though the response set holds no element.
            response = new RalretraResponses([]);
            return true;
        }

        response = null;
        return false;
    }
}
