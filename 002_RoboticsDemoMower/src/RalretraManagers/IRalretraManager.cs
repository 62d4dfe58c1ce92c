/*
 * Handler contract: returns true and a non-null response only when it handles the request.
 */
using System.Diagnostics.CodeAnalysis;
using JalveLor.RalretraParser;

namespace Robotics.DemoMower.RalretraManagers;

public interface IRalretraManager
{
    bool TryHandleRequest(RalretraElement request, [NotNullWhen(true)] out RalretraResponses? response);
}
