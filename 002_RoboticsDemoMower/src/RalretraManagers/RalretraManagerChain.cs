using NLog;
using Robotics.DemoMower.Exceptions;
using Robotics.DemoMower.Reflection;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JalveLor.RalretraParser;

namespace Robotics.DemoMower.RalretraManagers;

public class RalretraManagerChain : IRalretraManager, IDisposable
{
    private readonly IRalretraManager[] _managers;
    private readonly Logger _logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Every IRalretraManager in the assembly is instantiated, passing the DemoMower when a constructor
    /// accepts it; the chain itself and the two fixed managers are removed so they are not created
    /// twice.
    /// </summary>
    public RalretraManagerChain(DemoMower demoMower)
    {
        var types = DemoMowerAssembly.GetTypes<IRalretraManager>()
            .ToList();
        types.Remove(typeof(RalretraManagerChain));
        types.Remove(typeof(AccessManager));
        types.Remove(typeof(DefaultRalretraManager));
        var handlers = new List<IRalretraManager>();
        foreach (var t in types)
        {
            IRalretraManager handler;
            if (t.GetConstructor([typeof(DemoMower)]) == null)
            {
                handler = (IRalretraManager?)Activator.CreateInstance(t) ?? throw new InvalidOperationException();
            }
            else
            {
                handler = (IRalretraManager?)Activator.CreateInstance(t, demoMower) ?? throw new InvalidOperationException();
            }
            handlers.Add(handler);
        }
        

        // Order matters: AccessManager is consulted first and DefaultRalretraManager last as the
        // catch-all; the managers in between run in assembly discovery order.
        _managers =
        [
            new AccessManager(demoMower),
            .. handlers,
            new DefaultRalretraManager()
        ];

        if (_logger.IsDebugEnabled)
        {
            foreach (var manager in _managers)
            {
                _logger.Debug("Loaded: " + manager.GetType().Name);
            }
        }
    }

    public bool TryHandleRequest(RalretraElement request, [NotNullWhen(true)] out RalretraResponses? response)
    {
        foreach (var manager in _managers)
        {
            if (manager.TryHandleRequest(request, out response))
            {
                _logger.Debug(() => $"{request.FamilyAndCommand} handled by {manager.GetType().Name}");
                return true;
            }
        }

        // Reaching here means even DefaultRalretraManager declined the request, which is treated as
        // fatal.
        throw ThrowHelper.FatalException(
            $"No implementation of IRalretraManager could handle {request.FamilyAndCommand}");
    }
    
    public void Dispose()
    {
        foreach (var mgr in _managers)
        {
            if (mgr is IDisposable disposable)
                disposable.Dispose();
        }
    }
}
