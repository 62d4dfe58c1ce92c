using Robotics.DemoMower.Exceptions;
using JalveLor.RalretraParser;

namespace Robotics.DemoMower.Models;

public static class LoginLevelExtensions
{
    /// <summary>
    /// Maps a definition's login level name to the mower's level, ignoring case.
    /// </summary>
    public static LoginLevel GetMatchingLoginLevel(this RalretraLoginLevel ralretraLoginLevel)
    {
        if (Enum.TryParse<LoginLevel>(ralretraLoginLevel.Name, true, out var loginLevel))
        {
            return loginLevel;
        }

        throw new DemoMowerException($"Unknown login level in RALRETRA definition: {ralretraLoginLevel.Name}");
    }
}
