/*
 * Sets up the fake world for tests: one FakeAlleZo, a list of FakeNodes sharing its link and link
 * host, and an optional fake login handler. Tests add nodes with preset answers through CreateNode
 * or CreateDefaultNode. They then get a SendHelper that is wired to three of this class's methods:
 * SendFunction to send, CommandExistsFunction to check the scripts, and CanExecuteCommand to check
 * the loaded model. SendFunction routes to a node on the link host or to the fake connection, and
 * SendOnAlleZo turns the reply into an IResponse.
 */
using JalveLor.Linking;
using JalveLor.Robotics.MowerInterface;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.UnitTesting
{
    public class RalretraUnitTestEnvironment
    {
        /// <summary>
        /// Each new node takes the current value and then increments it, so link ids start at 1 and
        /// go up by one per node.
        /// </summary>
        private uint _latestLinkId = 1;
        /// <summary>
        /// Initializes a new instance of the <see cref="RalretraUnitTestEnvironment"/> class.
        /// </summary>
        /// <param name="initLoginHandler">initLoginHandler.</param>
        public RalretraUnitTestEnvironment(bool initLoginHandler = false)
        {
            // Without this flag LoginHandler stays null, and the fake connection and every node
            // receive null.
            if (initLoginHandler)
            {
                this.LoginHandler = new FakeLoginHandler();
            }

            // Created after LoginHandler because the FakeAlleZo constructor reads it.
            this.AlleZo = new FakeAlleZo(this);
            this.Nodes = new List<FakeNode>();
        }

        public FakeAlleZo AlleZo { get; }

        public List<FakeNode> Nodes { get; set; }

        public FakeLoginHandler LoginHandler { get; }

        /// <summary>
        /// creates a node and defines its command
        /// </summary>
        /// <param name="nodeType">node type.</param>
        /// <param name="nodeName">name.</param>
        /// <param name="commandDictionary">Dictionary with the command string as key e.g. Family.Command() and values is the expected output of the node as dictionary.</param>
        /// <returns>node.</returns>
        public FakeNode CreateDefaultNode(int nodeType, string nodeName, Dictionary<string, Dictionary<string, object>> commandDictionary = null)
        {
            var node = new FakeNode(this.AlleZo, this.LoginHandler, new NodeDescriptor(nodeType, nodeName), this._latestLinkId++, this.AlleZo.Link, this.AlleZo.LinkHost)
            {
                CommandDictionary = commandDictionary ?? new Dictionary<string, Dictionary<string, object>>(),
                IsDefaultNode = true
            };
            this.Nodes.Add(node);
            // A default node always brings a node named "Root" of type 0 with the next link id. A
            // first call therefore gives the default node id 1 and Root id 2, both added to Nodes.
            this.CreateNode(0, "Root");

            return node;
        }

        /// <summary>
        /// create node only.
        /// </summary>
        /// <param name="nodeType">Node type.</param>
        /// <param name="nodeName">Node Name.</param>
        /// <param name="commandDictionary">Dictionary with the command string as key and the expected output of the node as value.</param>
        /// <returns>node.</returns>
        public FakeNode CreateNode(int nodeType, string nodeName, Dictionary<string, Dictionary<string, object>> commandDictionary = null)
        {
            var node = new FakeNode(this.AlleZo, this.LoginHandler, new NodeDescriptor(nodeType, nodeName), this._latestLinkId++, this.AlleZo.Link, this.AlleZo.LinkHost)
            {
                CommandDictionary = commandDictionary ?? new Dictionary<string, Dictionary<string, object>>()
            };
            this.Nodes.Add(node);

            return node;
        }

        public async Task<IResponse> SendFunction(string message, IMowerNode node, int timeout = 300)
        {
            // Returns a failed response instead of throwing.
            if (node == null && this.AlleZo == null)
            {
                return new Response { Failed = true };
            }

            if (node != null)
            {
                var linkHost = this.AlleZo?.LinkHost;
                if (linkHost != null)
                {
                    // An exact match on name, type and id is preferred; otherwise the first node
                    // with the same name and type is used.
                    var nodeOnAlleZo = linkHost.Nodes.FirstOrDefault(i => i.Name == node.Name && i.Type == node.Type && i.Id == node.Id);
                    if (nodeOnAlleZo == null)
                    {
                        nodeOnAlleZo = linkHost.Nodes.FirstOrDefault(i => i.Name == node.Name && i.Type == node.Type);
                        if (nodeOnAlleZo == null)
                        {
                            return new Response { Failed = true };
                        }
                    }

                    return await SendOnAlleZo(nodeOnAlleZo, message, timeout);
                }
            }

            // Reached with no node, or when the link host is null; FakeAlleZo then passes the
            // message to its default or first node.
            if (this.AlleZo != null)
            {
                return await SendOnAlleZo(this.AlleZo, message, timeout);
            }

            return new Response { Failed = true };
        }

        public bool CommandExistsFunction(string family, string command, IMowerNode mowerNode)
        {
            // With no node given, every command is treated as existing.
            if (mowerNode == null)
            {
                return true;
            }

            // Looks in this environment's own Nodes list, not on the link host, and takes the
            // first node with the same type and name.
            var node = this.Nodes.FirstOrDefault(n =>
                n.Type == mowerNode.Type
                && n.Name == mowerNode.Name);
            if (node == null)
            {
                return false;
            }

            // This is a prefix test on the static scripts only, so a key "Fam.Cmd(a)" matches;
            // callback commands are not consulted.
            return node.CommandDictionary.Keys.Any(cmd => cmd.StartsWith(family + "." + command));
        }

        public bool CanExecuteCommand(string ralretraCommand, IMowerNode node = null, List<string> outParameters = null)
        {
            // "Fam.Cmd(Speed: uint8, Dir: bool)" splits into "Fam", "Cmd" and "Speed: uint8, Dir:
            // bool)"; a command without "(" has only two parts and is rejected.
            var commandSplit = ralretraCommand.Split(new[] { '.', '(' }, StringSplitOptions.RemoveEmptyEntries);
            if (commandSplit.Length != 3)
            {
                return false;
            }

            var family = commandSplit[0].Trim();
            var command = commandSplit[1].Trim();
            var inParameters = commandSplit[2].Trim();
            List<string> inParametersLowerCase = null;
            // For "Fam.Cmd()", the third part is just ")", and the in-parameters are not checked
            // at all.
            if (inParameters != ")")
            {
                inParametersLowerCase = new List<string>();
                foreach (var parameter in inParameters.TrimEnd(')').Split(','))
                {
                    // Only the name before ':' is kept, e.g. "Speed: uint8" gives "speed". The
                    // closing ")" is dropped before the list is split.
                    var parameterName = parameter.Trim().Split(':')[0];
                    inParametersLowerCase.Add(parameterName.ToLower());
                }
            }

            var model = this.AlleZo!.Parser.LoadedModel;
            if (node != null)
            {
                // When a node is given, its own model replaces the parser's loaded model; a node
                // that is missing or has no model fails the check.
                var nodeOnAlleZo = this.AlleZo.LinkHost!.Nodes.FirstOrDefault(i => i.Name.Equals(node.Name) && i.Type == node.Type);
                if (nodeOnAlleZo?.Model == null)
                {
                    return false;
                }

                model = nodeOnAlleZo.Model;
            }

            var commandElement = model.Elements.FirstOrDefault(element => element.Family == family && element.Command == command);
            if (commandElement == null)
            {
                return false;
            }

            if (inParametersLowerCase != null)
            {
                // Names must match in the same order and count, ignoring case.
                if (!commandElement.InParameters.Keys.Select(x => x.ToLower()).ToList().SequenceEqual(inParametersLowerCase))
                {
                    return false;
                }
            }

            if (outParameters != null)
            {
                // Requested out-parameters only need to be a subset, in any order.
                var existingOutParameters = commandElement.OutParameters.Keys.Select(x => x.ToLower()).ToList();
                // Requested out-parameters are lower-cased and compared against lower-cased model
                // names.
                if (!outParameters.All(x => existingOutParameters.Contains(x?.ToLower())))
                {
                    return false;
                }
            }

            return true;
        }

        public SendHelper GetSendHelper()
        {
            // The three checks are passed as delegates together with the fake connection.
            return new SendHelper(SendFunction, CommandExistsFunction, CanExecuteCommand, 1000, this.AlleZo);
        }

        private async Task<IResponse> SendOnAlleZo(AlleZo.IAlleZo device, string message, int timeout)
        {
            // Sent silently, so the fake call uses the given timeout and no other options.
            var sendResponse = await device.SendAsync(message, CancellationToken.None, timeoutMs: timeout, silent: true);
            // Any result other than Done, including the NoRalretraElement for an unscripted command,
            // becomes a failed response.
            if (sendResponse.ResponseResult != ResponseResult.Ok)
            {
                return new Response { Failed = true };
            }

            var response = new Response();
            foreach (var (key, value) in sendResponse.OutParameters)
            {
                // Each out-parameter is copied under its own name and wrapped in a ResponseValue.
                response[key] = new ResponseValue(value);
            }

            return response;
        }
    }
}
