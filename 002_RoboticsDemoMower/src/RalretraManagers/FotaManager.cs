/*
 * Handles firmware-transfer requests of the "Fota" family by changing the Fota state in the mower
 * model and echoing the request as a response, without moving any data. StartTransfer always sets
 * TransferringSw. StopTransfer sets SwReadyForInstallation or Idle, depending on whether an
 * install index file exists. Any other command is declined.
 */
using System.Diagnostics.CodeAnalysis;
using Robotics.DemoMower.Models;
using JalveLor.RalretraParser;

namespace Robotics.DemoMower.RalretraManagers;

public class FotaManager : RalretraManagerBase
{
    public FotaManager(DemoMower demoMower) : base(demoMower)
    {
    }

    protected override bool HandleRequest(NodeLink nodeLink, RalretraElement request, [NotNullWhen(true)] out RalretraElement? response)
    {
        // Returning false for a foreign family lets the chain offer the request to the next
        // manager.
        if (request.Family != "Fota")
        {
            response = null;
            return false;
        }

        switch (request.Command)
        {
            case "StartTransfer":
                return StartTransfer(request, out response);

            case "StopTransfer":
                return StopTransfer(request, out response);

            default:
                response = null;
                return false;
        }
    }

    private bool StartTransfer(RalretraElement request, out RalretraElement response)
    {
        _demoMower.MowerModel.Fota.State = FotaState.TransferringSw;
        // We don't actually initiate any transfers, so we just fake the response.
        response = request.CloneAsResponse();
        return true;
    }

    private bool StopTransfer(RalretraElement request, out RalretraElement response)
    {
        // For example, with a path of "/data" and "/data/Install/index.json" present, the state
        // becomes SwReadyForInstallation; if the file is missing or the path is null, it becomes
        // Idle.
        _demoMower.MowerModel.Fota.State = IsUpdateAvailable() ? FotaState.SwReadyForInstallation : FotaState.Idle;
        response = request.CloneAsResponse();
        return true;
    }

    private bool IsUpdateAvailable()
    {
        var folder = _demoMower.MowerModel.FileSystem.Path;
        // Without a configured folder there is nothing to install, so this counts as no update.
        if (folder == null)
            return false;
        return File.Exists(Path.Combine(folder, "Install", "index.json"));
    }
}
