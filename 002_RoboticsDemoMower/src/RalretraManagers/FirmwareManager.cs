/*
 * Emulates Firmware.ExtractInstaller. It reads an installer index from the model's file system and
 * maps each (node type, board type) pair of the application entries to a version. Nodes whose pair
 * is listed at another version are replaced in the model. The firmware flag is then set, so the
 * mower appears to have new software.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using NLog;
using Robotics.DemoMower.Models;
using JalveLor.RalretraParser;

namespace Robotics.DemoMower.RalretraManagers;

/// <summary>
/// Emulates firmware installation by moving nodes to the RALRETRA versions listed in the installer
/// index.
/// </summary>
public class FirmwareManager : RalretraManagerBase
{
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    public FirmwareManager(DemoMower demoMower)
        : base(demoMower)
    {
    }

    protected override bool HandleRequest(NodeLink nodeLink, RalretraElement request, [NotNullWhen(true)] out RalretraElement? response)
    {
        if (request.Family != "Firmware")
        {
            response = null;
            return false;
        }

        if (request.Command == "ExtractInstaller")
        {
            return ExtractInstaller(request, out response);
        }

        response = null;
        return false;
    }

    private bool ExtractInstaller(RalretraElement request, out RalretraElement? response)
    {
        // Read json installer index from file system
        // Something like M4:\Install\index.json
        var fileSystem = _demoMower.MowerModel.FileSystem;
        // Without an available file system and a non-blank path, nothing is read and the request
        // is left unanswered.
        if (!fileSystem.Available || string.IsNullOrWhiteSpace(fileSystem.Path))
        {
            _logger.Error("Cannot call Firmware.ExtractInstaller without a file system available");
            response = null;
            return false;
        }

        var installerIndexFile = Path.Combine(fileSystem.Path, "Install", "index.json");
        if (!File.Exists(installerIndexFile))
        {
            _logger.Error("Cannot find installer index file at {InstallerIndexFilePath}", installerIndexFile);
            response = null;
            return false;
        }

        InstallerIndex installerIndex;
        using (var installerIndexStream = File.OpenRead(installerIndexFile))
        {
#pragma warning disable IL2026
            // Default System.Text.Json options are used, so property names must match in exact
            // case. A document without Softwares fails, because that property is required.
            installerIndex = JsonSerializer.Deserialize<InstallerIndex>(installerIndexStream)!;
#pragma warning restore IL2026
        }

        // Only Application entries count. Two of them with the same node type and board type make
        // ToDictionary throw.
        var upgrades = installerIndex.Softwares
            .Where(sw => sw.Type == InstallerFirmwareType.Application)
            .ToDictionary(
                sw => (nodeType: sw.NodeType, boardType: sw.BoardType),
                sw => sw.Version
            );

        // A snapshot list is iterated because ReplaceNode may change the model's nodes during the
        // loop. For example, with an entry for type 5 at "2.1": a type-5 node on that board at
        // "2.0" is replaced, one already at "2.1" is skipped, and a node with no entry is kept
        // with a warning.
        foreach (var oldNode in _demoMower.MowerModel.Nodes.ToList())
        {
            // Figure out which new node we should use
            if (!upgrades.TryGetValue((oldNode.Type, oldNode.BoardType), out var newRalretraVersion))
            {
                _logger.Warn("Could not find a new Ralretra version for node type {nodeType} & board type: {boardType}", oldNode.Type, oldNode.BoardType);
                continue;
            }

            if (oldNode.RalretraVersion == newRalretraVersion)
            {
                _logger.Trace("Old node {oldNode} already has version {newVersion}", oldNode.ToShortString(), newRalretraVersion);
                continue;
            }

            _logger.Info("Replacing {oldNode}, from {oldRalretraVersion} to {newRalretraVersion}", oldNode.ToShortString(), oldNode.RalretraVersion, newRalretraVersion);
            // DemoMower.TryGetNodeLink drops any link whose node is no longer in MowerModel.Nodes,
            // so links to a node replaced out of that list stop resolving.
            _demoMower.MowerModel.ReplaceNode(oldNode, oldNode.WithRalretraVersion(newRalretraVersion));
        }

        // Used to mock ECC Restart
        _demoMower.MowerModel.Firmware.NewSwInstalled = true;

        response = request.CloneAsResponse();
        return true;
    }
}

/// <summary>
/// Deserialization target for Install/index.json.
/// </summary>
internal class InstallerIndex
{
    public required Software[] Softwares { get; init; }
}

internal class Software
{
    public InstallerFirmwareType Type { get; set; }
    public int NodeType { get; set; }
    public RoboticsVersion BoardType { get; set; }
    public string Version { get; set; } = null!;
}
