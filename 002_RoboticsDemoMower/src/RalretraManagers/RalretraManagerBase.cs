/*
 * Base for managers that need an existing link. TryHandleRequest resolves the request's LinkId and
 * declines at once when no link exists. HandleRequest therefore only ever runs with a resolved
 * NodeLink. The single element the subclass produces is returned as the response.
 */
using System.Diagnostics.CodeAnalysis;
using Robotics.DemoMower.Models;
using JalveLor.RalretraParser;

namespace Robotics.DemoMower.RalretraManagers;

public abstract class RalretraManagerBase : IRalretraManager
{
    protected readonly DemoMower _demoMower;
    protected RalretraManagerBase(DemoMower demoMower)
    {
        _demoMower = demoMower;        
    }

    public bool TryHandleRequest(RalretraElement request, [NotNullWhen(true)] out RalretraResponses? response)
    {
        if (!_demoMower.TryGetNodeLink(request.LinkId, out var nodeLink))
        {
            response = null;
            return false;
        }
        
        if (HandleRequest(nodeLink, request, out var ralretraResponse))
        {
            response = ralretraResponse;
            return true;
        }
        response = null;
        return false;
    }

    protected abstract bool HandleRequest(NodeLink nodeLink, RalretraElement request, [NotNullWhen(true)] out RalretraElement? response);

    /// <summary>
    /// Clones the request as a response and sets the out parameter named by parameterName to value.
    /// It always returns true, so a subclass can return its result directly, as HwInfoManager does.
    /// </summary>
    protected static bool MapResponse(RalretraElement request, out RalretraElement response, string parameterName, object value)
    {
        response = request.CloneAsResponse();
        response.OutParameters[parameterName].Value = value;
        return true;
    }
}
