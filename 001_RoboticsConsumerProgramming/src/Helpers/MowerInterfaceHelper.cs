using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalveLor;
using JalveLor.Linking;
using JalveLor.Robotics.MowerInterface;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace Robotics.ConsumerProgramming.Helpers
{
    public class MowerInterfaceHelper
    {
        private readonly Logger _logger;

        private readonly IAlleZo _alleZo;
        private readonly IParser _parser;
        private readonly CancellationToken _cancel;
        /// <summary>
        /// The cancellation token is captured once and used for every send made through this
        /// instance.
        /// </summary>
        public MowerInterfaceHelper(IAlleZo alleZo, IParser parser, CancellationToken cancel)
        {
            _alleZo = alleZo;
            _parser = parser;
            _cancel = cancel;

            _logger = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Sends a message and awaits the response.
        /// </summary>
        /// <param name="message">Message to send.</param>
        /// <param name="timeout">Time in milliseconds for the response to arrive.</param>
        /// <returns>The response.</returns>
        public async Task<IResponse> Send(string message, IMowerNode node, int timeout)
        {
            if (node == null && _alleZo == null)
            {
                _logger.Error("Send " + message + " failed since node and AlleZo is null.");

                return new Response
                {
                    Failed = true
                };
            }

            if (node != null && _alleZo?.LinkHost != null)
            {
                var linkHost = _alleZo.LinkHost;

                // The Id is part of the match only when the node has one. Otherwise the first node
                // with the same Name and Type is picked, which matters when duplicates exist.
                var linkNode = node.Id.HasValue ?
                    linkHost.Nodes.FirstOrDefault(i => i.Name.Equals(node.Name) && i.Type == node.Type && i.Id == node.Id.Value) :
                    linkHost.Nodes.FirstOrDefault(i => i.Name.Equals(node.Name) && i.Type == node.Type);

                if (linkNode == null)
                {
                    _logger.Error("Send " + message + " failed since no linkNode could be found.");

                    return new Response
                    {
                        Failed = true
                    };
                }

                return await SendOnAlleZo(linkNode, message, timeout);
            }

            if (_alleZo != null)
            {
                return await SendOnAlleZo(_alleZo, message, timeout);
            }

            _logger.Error("Send " + message + " failed.");

            return new Response
            {
                Failed = true
            };
        }

        /// <summary>
        /// With no node, the parser's loaded model is searched. With a node, only that node's model
        /// is searched. This path needs a non-null _alleZo and LinkHost, and unlike Send it
        /// ignores the node Id.
        /// </summary>
        public bool MowerInterfaceCommandExistsMethod(string family, string command, IMowerNode node = null)
        {
            var model = _parser.LoadedModel;

            if (node == null)
            {
                return model.Elements.Any(element => element.Family == family && element.Command == command);
            }

            var linkHost = _alleZo.LinkHost;
            var linkNode = linkHost.Nodes.FirstOrDefault(i => i.Name.Equals(node.Name) && i.Type == node.Type);

            if (linkNode?.Model == null)
            {
                return false;
            }

            model = linkNode.Model;

            return model.Elements.Any(element => element.Family == family && element.Command == command);
        }

        /// <summary>
        /// Determines if a command exists.
        /// Verifies that the parameters and outdata matches the definition file.
        /// </summary>
        /// <param name="ralretraCommand">Command to execute.</param>
        /// <param name="node">Node to execute command on. If null it will search locally.</param>
        /// <param name="outParameters">Out Parameters to match.</param>
        /// <returns>True if command is the expected format is matched.</returns>
        public bool MowerInterfaceCanExecuteCommand(string ralretraCommand, IMowerNode node = null, List<string> outParameters = null)
        {
            // Expects "Family.Command(params)". Example: "Sys.Get(a:int, b)" splits into "Sys",
            // "Get" and "a:int, b)". Any other number of dot-separated parts is rejected.
            var delimiterChars = new[] { '.', '(' };
            var commandParts = ralretraCommand.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

            if (commandParts.Length != 3)
            {
                _logger.Error("Could not parse string, wrong format.");

                return false;
            }

            var family = commandParts[0].Trim();
            var command = commandParts[1].Trim();
            var inParameter = commandParts[2].Trim();

            List<string> parameterNames = null;
            // A remaining part of ")" means the command was written with empty parentheses, so
            // in-parameters are not checked. Otherwise the closing ")" is removed before the
            // parameter names are split.
            if (inParameter != ")")
            {
                parameterNames = new List<string>();
                var inParameterStrings = inParameter.TrimEnd(')').Split(',');
                foreach (var inParameterString in inParameterStrings)
                {
                    // Only the name before ":" is kept, and it is lower-cased so it can be
                    // compared with the lower-cased definition keys.
                    var parameterName = inParameterString.Trim().Split(':')[0];
                    parameterNames.Add(parameterName.ToLower());
                }
            }

            var model = _parser.LoadedModel;

            if (node != null)
            {
                var linkHost = _alleZo.LinkHost;
                var linkNode = linkHost.Nodes.FirstOrDefault(i => i.Name.Equals(node.Name) && i.Type == node.Type);

                if (linkNode?.Model == null)
                {
                    return false;
                }

                model = linkNode.Model;
            }

            var element = model.Elements.FirstOrDefault(element => element.Family == family && element.Command == command);

            if (element == null)
            {
                _logger.Warn("Can't execute: " + ralretraCommand + ". Command does not exist in ralretra definition file.");

                return false;
            }

            if (parameterNames != null)
            {
                var existingInParameters = element.InParameters.Keys.Select(x => x.ToLower()).ToList();
                // In-parameters must match in count and in order, ignoring case.
                var inParametersAreEqual = existingInParameters.SequenceEqual(parameterNames);

                if (!inParametersAreEqual)
                {
                    _logger.Warn($"Can't execute: {ralretraCommand}. In parameters does not match ralretra defintion file. Expected parameters: " +
                        $"{string.Join(", ", parameterNames)}, Parameters in ralretra definition: {string.Join(", ", existingInParameters)}.");

                    return false;
                }
            }

            if (outParameters != null)
            {
                var existingOutParameters = element.OutParameters.Keys.Select(x => x.ToLower()).ToList();
                // Out-parameters only need to be a subset of the definition. They are lower-cased
                // and compared against lower-cased keys.
                var outParametersAreEqual = outParameters.All(x => existingOutParameters.Contains(x?.ToLower()));

                if (!outParametersAreEqual)
                {
                    _logger.Warn($"Can't execute: {ralretraCommand}. Out parameters does not match ralretra defintion file. Expected parameters: " +
                        $"{string.Join(", ", outParameters)}, Parameters in ralretra definition: {string.Join(", ", existingOutParameters)}.");

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Any result other than ExecuteOk is reported only as a failure, with no result code. The
        /// method is virtual so tests can replace device I/O.
        /// </summary>
        protected virtual async Task<IResponse> SendOnAlleZo(IAlleZo device, string message, int timeout)
        {

            //AlleZo.SendAsync Can throw TimeoutException
            var resp = await device
                .SendAsync(message, _cancel, timeout, true);

            if (resp.ResponseResult != ResponseResult.Ok)
            {
                return new Response
                {
                    Failed = true
                };
            }

            var response = new Response();

            foreach (var parameter in resp.OutParameters)
            {
                response.Add(parameter.Key, new ResponseValue(parameter.Value));
            }

            return response;
        }

    }
}
