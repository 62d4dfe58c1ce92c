/*
 * Console command that starts, queries and stops periodic watches on parsed RALRETRA commands,
 * optionally limited to one link node. ExecuteAsync reads the argument list: an untyped argument
 * names the command to watch and creates a watch; otherwise the first recognised typed argument
 * (stop, stopall, get, getall or ?) picks the action. Creating, getting and stopping a single
 * watch all parse the command text with the AlleZo parser and derive a watch name from it. They
 * then find or change entries in the shared Watches collection by that name plus a node name.
 * Failures come back as handled results with Success false and an error Text, and they are logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using JalveLor.Linking;
using JalveLor.Robotics.Commands.CommandResults;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using JalveLor.Watches;

namespace JalveLor.Robotics.Commands
{
    public class WatchCommand : INodeConsoleCommand
    {
        /// <summary>
        /// Interval in milliseconds used when no interval argument is given; it also appears in the
        /// help text.
        /// </summary>
        private const int DefaultInterval = 2000;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly AlleZo.AlleZo _alleZo;
        private readonly Watches.Watches _watches;

        public List<string> Name { get; } = new() {"watch"};

        public string Description { get; } =
            $"watch -c <tifcommand> -interval <Optional: interval, default = {DefaultInterval}";        

        public CommandInformationModel CommandInformation { get; }

        public bool RequiresOpenDevice => true;

        public WatchCommand(AlleZo.AlleZo alleZo, Watches.Watches watches)
        {
            _alleZo = alleZo;
            _watches = watches;
            // Built once here and reused by the help result; its mandatory and optional lists feed
            // CommandInformationModel.Example.
            CommandInformation = new CommandInformationModel
            {
                Command = "watch",
                MandatoryArguments = new List<string>() { "<ralretraCommand>" },
                OptionalArguments = new List<string> { $"-interval <time in ms>, defaultValue = {DefaultInterval}" },
                SpecialArguments = new List<string> { "-get <ralretraCommand>: Get watch for ralretraCommand", "-getall: Get all watches", "-stop <ralretraCommand>: Stop watch for ralretraCommand", "-stopall; Stop all watches" }
            };
        }

        /// <summary>
        /// Runs without a target node, so create uses the selected node and the other actions match
        /// watches on any node.
        /// </summary>
        public async Task<CommandExecutionResult> ExecuteAsync(List<ConsoleCommandArg> arguments)
        {
            return await ExecuteAsync(arguments, null);
        }

        /// <summary>
        /// Completes synchronously and wraps its result in a finished task, so an exception such as
        /// a bad interval value is thrown from this call itself rather than through the task.
        /// </summary>
        public Task<CommandExecutionResult> ExecuteAsync(List<ConsoleCommandArg> arguments, string targetNodeName)
        {
            CommandExecutionResult commandResult = null;
            INode targetNode = null;

            // An unknown node name ends the call at once with a failed, handled list result,
            // before any argument is read.
            if (targetNodeName != null)
            {
                targetNode = _alleZo.LinkHost.Nodes.FirstOrDefault(n => n.Name == targetNodeName);

                if (targetNode == null)
                {
                    return Task.FromResult<CommandExecutionResult>(new ListExecutionResult()
                    {
                        Success = false, Handled = true, Text = $"{targetNodeName} is not a valid node."
                    });
                }
            }

            // The command to watch is the first argument with no type; typed arguments such as
            // interval or stop are options.
            var firstArg = arguments.FirstOrDefault(a => a.Type == null);
            var commandArg = firstArg?.Value;

            if (!string.IsNullOrEmpty(commandArg))
            {
                var interval = arguments.FirstOrDefault(a => a.Type == "interval")?.Value;
                // A missing interval argument, or one with a null value, falls back to 2000 ms; a
                // non-numeric value makes Convert.ToInt32 throw a FormatException, which nothing
                // here catches.
                var watchInterval = interval == null ? DefaultInterval : Convert.ToInt32(interval);

                commandResult = CreateWatch(commandArg, watchInterval, targetNode);
            }
            else
            {
                foreach (var argument in arguments)
                {
                    // Types are matched case-insensitively and unknown types are skipped. The loop
                    // stops at the first argument that yields a result, so if stop and stopall are
                    // both given, only the earlier one runs.
                    switch (argument.Type.ToLower())
                    {
                        case "stop":
                            commandResult = StopWatch(argument.Value, targetNode);
                            break;
                        case "stopall":
                            commandResult = StopAllWatches(targetNode);
                            break;
                        case "get":
                            commandResult = GetWatchResult(argument.Value, targetNode);
                            break;
                        case "getall":
                            commandResult = GetResultForAllWatches(targetNode);
                            break;
                        case "?":
                            commandResult = CreateHelpInformationResult();
                            break;
                    }

                    if (commandResult != null)
                        break;
                }
            }

            // Reached when no argument produced a result, for example with an empty list or only
            // unrecognised types.
            if (commandResult == null)
                commandResult = new ListExecutionResult()
                {
                    Handled = true, Success = false, Text = "Failed to run command."
                };
            return Task.FromResult(commandResult);
        }

        /// <summary>
        /// Creates and starts one watch. It is refused when parsing fails, when the node is
        /// unknown, or when a watch with the same derived name already exists under the resolved
        /// node name.
        /// </summary>
        public CommandExecutionResult CreateWatch(string command, int interval, INode targetNode)
        {
            var ralretraElement = GetRalretraElementFromCommand(command);

            if (ralretraElement is NoRalretraElement)
            {
                return CreateErrorResult($"Failed to create watch for RALRETRA command: {command}");
            }

            INode node;
            // A given target is resolved again by name against LinkHost.Nodes; with no target, the
            // host's selected node is used.
            if (targetNode != null)
            {
                node = _alleZo.LinkHost.Nodes.FirstOrDefault(n => n.Name == targetNode.Name);

                if (node == null)
                {
                    return CreateErrorResult($"{targetNode} is not a valid node.");
                }
            }
            else
            {
                node = _alleZo.LinkHost.SelectedNode;
            }

            // A node named Root is replaced by the first other node in the list with the same
            // model name; if there is none, Root is kept.
            if (node != null && node.Name == "Root")
            {
                foreach (INode tempNode in _alleZo.LinkHost.Nodes)
                {
                    if (tempNode.ModelName == node.ModelName && tempNode.Name != "Root")
                    {
                        node = tempNode;
                        break;
                    }
                }
            }


            // With no node at all, the duplicate check below looks under the name Watches.
            var nodeName = node == null ? "Watches" : node.Name;

            // Watches are keyed by this derived name, not by the raw command text, so get and stop
            // must derive the same name from their own input to find the watch.
            var ralretraElementName = CreateUniqueName(ralretraElement);

            if (TryGetWatch(nodeName,ralretraElementName, out _))
            {
                return CreateErrorResult($"Failed to create watch since it already exists for RALRETRA command: {command}");
            }

            // A null return from Add is reported as a failed create.
            var watch = node == null ? 
                _watches.Add(ralretraElementName, _alleZo, null, interval) : 
                _watches.Add(ralretraElementName, _alleZo, node.Name, interval);

            if (watch == null)
            {
                return CreateErrorResult($"Failed to create watch for RALRETRA command: {command}");
            }

            // Start runs only after Add returned a watch, and it receives the same interval that
            // Add did.
            watch.Start(interval);
            return new CommandExecutionResult()
            {
                Handled = true, Success = true, Text = "Watch created successfully."
            };
        }

        public bool TryGetWatch(string nodeName, string ralretraElementName, out Watch watch)
        {
            // Takes the first watch whose RalretraCommand equals the derived name and, when
            // nodeName is not null, whose NodeName also matches; a null nodeName matches any node.
            watch = _watches.OfType<Watch>().FirstOrDefault(w =>
                nodeName != null ? w.NodeName == nodeName && w.RalretraCommand == ralretraElementName : w.RalretraCommand == ralretraElementName);
            return watch != null;
        }

        public CommandExecutionResult GetWatchResult(string ralretraCommand, INode node)
        {
            var ralretraElement = GetRalretraElementFromCommand(ralretraCommand);
            var ralretraElementName = CreateUniqueName(ralretraElement);

            Watch watch;

            // With no node, this is the same lookup as TryGetWatch with a null node name.
            if (node == null)
            {
                watch = _watches.OfType<Watch>().FirstOrDefault(w => w.RalretraCommand == ralretraElementName);
                if (watch == null)
                {
                    return CreateErrorResult($"No watch exists on command {ralretraCommand}");
                }
            }
            else
            {
                if (!TryGetWatch(node.Name, ralretraElementName, out watch))
                {
                    return CreateErrorResult($"No watch exists on node {node.Name} for command {ralretraCommand}");
                }
            }

            return CreateWatchCommandExecutionResults(watch);
        }

        public ListExecutionResult GetResultForAllWatches(INode node)
        {
            var commandExecutionResults = new List<CommandExecutionResult>();

            // With a node, only that node's watches are listed, otherwise every watch. Each item's
            // Success reflects whether the last response was Ok, and unlike GetWatchResult these
            // items carry no error Text.
            if (node != null)
            {
                foreach (var watch in _watches.OfType<Watch>().Select(w => w).Where(w => w.NodeName == node.Name).ToList())
                {
                    commandExecutionResults.Add(new WatchCommandExecutionResult()
                    {
                        Handled = true,
                        Success = watch.Response.ResponseResult == ResponseResult.Ok,
                        RalretraElement = watch.Response,
                        Time = watch.LatestExecutionTime,
                        NodeName = watch.NodeName
                    });
                }
            }
            else
            {
                foreach (var watch in _watches.OfType<Watch>())
                {
                    commandExecutionResults.Add(new WatchCommandExecutionResult()
                    {
                        Handled = true,
                        Success = watch.Response.ResponseResult == ResponseResult.Ok,
                        RalretraElement = watch.Response,
                        Time = watch.LatestExecutionTime,
                        NodeName = watch.NodeName
                    });
                }
            }


            // The list itself reports success even when it holds no watches.
            return new ListExecutionResult()
            {
                Handled = true,
                Success = true,
                Text = string.Empty,
                ExecutionResults = commandExecutionResults
            };
        }

        public CommandExecutionResult StopWatch(string command, INode targetNode = null)
        {
            var ralretraElement = GetRalretraElementFromCommand(command);
            var ralretraElementName = CreateUniqueName(ralretraElement);

            // A null target makes TryGetWatch match the first watch with this name on any node.
            if (!TryGetWatch(targetNode?.Name, ralretraElementName, out var watch))
            {
                return CreateErrorResult($"No watch exists for command: {command}");
            }
            
            // End is called before the watch leaves the collection.
            watch.End();
            _watches.Remove(watch);

            return CreateSuccessExecutionResult($"Watch: {watch.Name} has been stopped.");
        }

        public CommandExecutionResult StopAllWatches(INode node)
        {
            // An empty collection is an error even when a node is given.
            if (!_watches.Any())
            {
                return CreateErrorResult("No watches currently running.");
            }

            if (node != null)
            {
                // ToList takes a snapshot, so removing watches from _watches does not disturb this
                // enumeration.
                var nodeWatches = _watches.OfType<Watch>().Select(w => w).Where(w => w.NodeName == node.Name).ToList();

                if (!nodeWatches.Any())
                {
                    return CreateErrorResult($"No watches are currently running on node: {node.Name}");
                }

                for (var i = nodeWatches.Count - 1; i >= 0; i--)
                {
                    nodeWatches[i].End();
                    _watches.Remove(nodeWatches[i]);
                }

                return CreateSuccessExecutionResult($"All watches has been stopped on node {node.Name}");
            }

            // Without a node, every watch is ended through EndAll before the collection is
            // emptied.
            _watches.EndAll();
            _watches.Clear();

            return CreateSuccessExecutionResult("All watches has been stopped.");
        }

        private RalretraElement GetRalretraElementFromCommand(string command)
        {
            // The command text is parsed against the model named by AlleZo.ModelName.
            var ralretraModel = _alleZo.Parser.GetModel(_alleZo.ModelName);
            return _alleZo.Parser.StringToRalretraElement(command, ralretraModel, 0);
        }

        /// <summary>
        /// Text carries the response's Error only when the result is not Ok.
        /// </summary>
        private WatchCommandExecutionResult CreateWatchCommandExecutionResults(Watch watch)
        {
            return new WatchCommandExecutionResult()
            {
                Handled = true,
                Success = watch.Response.ResponseResult == ResponseResult.Ok,
                Text = watch.Response.ResponseResult == ResponseResult.Ok ? string.Empty : watch.Response.Error,
                RalretraElement = watch.Response,
                Time = watch.LatestExecutionTime,
                NodeName = watch.NodeName
            };
        }

        /// <summary>
        /// Failures are logged at error level and returned as handled results with Success false,
        /// not thrown.
        /// </summary>
        private CommandExecutionResult CreateErrorResult(string errorMessage)
        {
            _logger.Error(errorMessage);
            return new CommandExecutionResult()
                {Handled = true, Success = false, Text = errorMessage};
        }

        private CommandExecutionResult CreateSuccessExecutionResult(string message)
        {
            _logger.Info(message);
            return new CommandExecutionResult()
                {Handled = true, Success = true, Text = message};
        }

        /// <summary>
        /// Help comes back as a list holding one HelpCommandExecutionResult with this command's
        /// CommandInformation, stamped with the local time.
        /// </summary>
        private ListExecutionResult CreateHelpInformationResult()
        {
            var watchResult = new ListExecutionResult()
            {
                Handled = true, Success = true, Time = DateTime.Now, ExecutionResults = new List<CommandExecutionResult>()
                {
                    new HelpCommandExecutionResult()
                        { Handled = true, Success = true, CommandInformationModels = new List<CommandInformationModel>() { CommandInformation } }
                }
            };

            return watchResult;
        }

        /// <summary>
        /// A name built from the input parameters wins. Otherwise an out parameter named index
        /// prefixes FamilyAndCommand, so index 3 gives "3 - " followed by FamilyAndCommand;
        /// otherwise FamilyAndCommand is used alone.
        /// </summary>
        private string CreateUniqueName(RalretraElement ralretraElement)
        {
            var watchName = CreateUniqueNameFromInParameters(ralretraElement);
            if (!string.IsNullOrEmpty(watchName))
                return watchName;

            var index = GetIndexFromOutParameters(ralretraElement);
            return index > -1 ? $"{index} - {ralretraElement.FamilyAndCommand}" : ralretraElement.FamilyAndCommand;
        }

        private string CreateUniqueNameFromInParameters(RalretraElement e)
        {
            var ralretraElementName = "";
            // With no input parameters, the empty name sends CreateUniqueName on to the
            // index-based naming.
            if (e.InParameters.Count == 0)
                return ralretraElementName;

            try
            {
                // Keeps ToStringWithParams up to and including its first opening parenthesis; if
                // there is none, IndexOf gives -1 and the prefix is empty.
                ralretraElementName = e.ToStringWithParams.Substring(0, e.ToStringWithParams.IndexOf("(", StringComparison.Ordinal) + 1);

                var i = 0;
                // Appends each parameter's DescriptiveString with spaces removed, joined by ", "
                // and closed with ")". For example, prefix "Read(" with values "1 2" and "A" gives
                // "Read(12, A)".
                foreach (var parameter in e.InParameters)
                    ralretraElementName += i++ == e.InParameters.Count - 1 ? $"{parameter.Value.DescriptiveString.Replace(" ", "")})" : $"{parameter.Value.DescriptiveString.Replace(" ", "")}, ";
            }
            catch (Exception)
            {
                // Any failure while building the name yields an empty string, so CreateUniqueName
                // falls back to the other naming.
                ralretraElementName = "";
            }

            return ralretraElementName;
        }

        private int GetIndexFromOutParameters(RalretraElement ralretraElement)
        {
            // Returns ValueAsInt32 of the first out parameter whose Value is named index; -1 comes
            // back when the matched entry has a null Value, and CreateUniqueName treats -1 as no
            // index.
            return ralretraElement.OutParameters.FirstOrDefault(p => p.Value.Name == "index").Value?.ValueAsInt32 ??
                   -1;
        }        
    }
}
