using System.Diagnostics.CodeAnalysis;
using JalveLor.RalretraParser;

namespace Robotics.DemoMower.RalretraManagers;

/// <summary>
/// Fallback that answers every request with an Ok response whose out parameters keep their default
/// values.
/// </summary>
public class DefaultRalretraManager : IRalretraManager
{
    public bool TryHandleRequest(RalretraElement request, [NotNullWhen(true)] out RalretraResponses? responses)
    {
        var response = request.CloneAsResponse();
        foreach (var outParameter in response.OutParameters.Values)
        {
            // Bytes must be initialized as some value because they can't be 0-length. Rest of data types are automatically 0 initialized
            if (outParameter.Type.SimpleType == RalretraSimpleType.ByteArray)
            {
                // The array has the parameter's declared length and is filled with zero bytes.
                outParameter.Value = new byte[outParameter.Length];
            }
        }

        responses = response;
        return true;
    }
}
