/*
 * Gates requests by the login levels their RALRETRA element allows. A request with no levels, or
 * one the node link's current level satisfies, gets no response here. Any other request gets an
 * access-denied copy of itself, and the denial is logged.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;
using NLog;
using Robotics.DemoMower.Models;
using JalveLor.RalretraParser;

namespace Robotics.DemoMower.RalretraManagers;

public class AccessManager : RalretraManagerBase
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Caches the LoginLevel that each RALRETRA level maps to, for the life of this manager.
    /// </summary>
    private readonly ConcurrentDictionary<RalretraLoginLevel, LoginLevel> _loginLevelMap = new();

    public AccessManager(DemoMower demoMower)
        : base(demoMower)
    {
    }

    protected override bool HandleRequest(NodeLink nodeLink, RalretraElement request, [NotNullWhen(true)] out RalretraElement? response)
    {
        var availableLoginLevels = request.LoginLevels;
        // A null or empty list means the element has no login restriction.
        if (availableLoginLevels == null || availableLoginLevels.Count == 0)
        {
            response = null;
            return false;
        }

        // Check access
        if (HasAccess(request.LoginLevels, nodeLink.LoginLevel))
        {
            response = null;
            return false;
        }

        // Deny request
        Logger.Warn($"Access denied: {request.FamilyAndCommand} {nodeLink}");
        response = request.CloneAsAccessDenied();
        return true;
    }

    private bool HasAccess(IReadOnlyList<RalretraLoginLevel> availableLoginLevels, LoginLevel currentLoginLevel)
    {
        // The list is read in order, and one entry that grants access is enough.
        foreach (var ralretraLoginLevel in availableLoginLevels)
        {
            // If not cached, map and cache
            if (!_loginLevelMap.TryGetValue(ralretraLoginLevel, out var mappedLoginLevel))
            {
                mappedLoginLevel = ralretraLoginLevel.GetMatchingLoginLevel();
                _loginLevelMap[ralretraLoginLevel] = mappedLoginLevel;
            }

            // Operator is matched only exactly, not by order: a link at any other level never
            // passes this entry. Other levels pass when the current level is at least the mapped
            // one in enum order.
            if (mappedLoginLevel == LoginLevel.Operator)
            {
                if (currentLoginLevel != LoginLevel.Operator)
                {
                    continue;
                }

                return true;
            }

            // Module access is allowed if node has at least the needed login level
            if (currentLoginLevel >= mappedLoginLevel)
            {
                return true;
            }
        }

        // When no access is found return false
        return false;
    }
}
