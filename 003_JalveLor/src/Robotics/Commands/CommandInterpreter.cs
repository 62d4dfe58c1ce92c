/*
 * Turns one typed console line into a call on one of the command objects registered in the
 * constructor. ExecuteCommand echoes the line to the optional console buffer and splits it with
 * ParseCommandString into a command word and an argument list. It then picks the first registered
 * command with a case-insensitive name match and refuses commands that need an open device while
 * AlleZo is not connected. Node-aware commands also receive the target node name. A handled result
 * is returned as is; otherwise, including when nothing matches, an unhandled success with empty
 * text comes back.
 */
using NLog;
using JalveLor.Interfaces;
using JalveLor.Robotics.MowerInterface.G4;
using JalveLor.AlleZo;
using JalveLor.Watches;
using IMower = JalveLor.Robotics.MowerInterface.IMower;

namespace JalveLor.Robotics.Commands
{
    public class CommandInterpreter
    {
        private readonly IConsoleBuffer _consoleBuffer;
        private readonly AlleZo.AlleZo _alleZo;

        /// <summary>
        /// Lookups take the first match in insertion order, so if two commands shared a name, the
        /// one registered earlier would win.
        /// </summary>
        private readonly List<IConsoleCommand> _commands = new List<IConsoleCommand>();
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// consoleBuffer may be null; then nothing is echoed, and the login commands receive null
        /// and put their message in the result text instead of printing it.
        /// </summary>
        public CommandInterpreter(AlleZo.AlleZo alleZo, Func<IMower> getMowerInterfaceFunc, RoboticsLoginHandler loginHandler, Watches.Watches watches, IConsoleBuffer consoleBuffer = null)
        {
            this._consoleBuffer = consoleBuffer;
            this._alleZo = alleZo;

            this.AddCommand<LoginServiceCommand>(new LoginServiceCommand(_alleZo, _consoleBuffer, getMowerInterfaceFunc, loginHandler));
            this.AddCommand<LoginAdvancedCommand>(new LoginAdvancedCommand(alleZo, consoleBuffer, getMowerInterfaceFunc, loginHandler));
            this.AddCommand<WatchCommand>(new WatchCommand(_alleZo, watches));
            this.AddCommand<RefreshNodesCommand>(new RefreshNodesCommand(_alleZo));
        }
        
        /// <summary>
        /// Node-aware commands reached through this overload get a null target and act on the whole
        /// connection.
        /// </summary>
        public async Task<CommandExecutionResult> ExecuteCommand(string text, string source)
        {
            return await ExecuteCommand(text, source, null);
        }

        /// <summary>
        /// Only parses and matches names; connection state is not checked and nothing runs. Empty
        /// text parses to a null command word, which matches no name, and null text makes parsing
        /// throw and return null, so both give false.
        /// </summary>
        public bool CanExecute(string text)
        {
            CommandInfo commandInfo = this.ParseCommandString(text);

            if (commandInfo == null)
                return false;

            IConsoleCommand command = _commands.FirstOrDefault(c => c.Name.Any(n => n.Equals(commandInfo.Command, StringComparison.CurrentCultureIgnoreCase)));
            
            return (command != null);
        }

        public async Task<CommandExecutionResult> ExecuteCommand(string text, string source, string targetNode)
        {
            // The echo happens before parsing, so even a line that fails to parse is shown, as ">
            // text" or "> source: text".
            if (_consoleBuffer != null)
            {
                string cmdText;
                if (string.IsNullOrWhiteSpace(source))
                    cmdText = $"> {text}";
                else
                    cmdText = $"> {source}: {text}";
                
                _consoleBuffer.AddText(cmdText, ElementType.Info);
            }
            
            CommandInfo commandInfo = this.ParseCommandString(text);

            // Parsing returns null only when it threw, for example on null text or on an argument
            // that is a lone "-".
            if (commandInfo == null)
                return new CommandExecutionResult()
                {
                    Success = false, 
                    Text = $"Failed to parse commandString: {text}",
                    Handled = true
                };
            
            // Same lookup as CanExecute; empty input has a null command word and falls through to
            // the unhandled result below.
            IConsoleCommand command = _commands.FirstOrDefault(c => c.Name.Any(n => n.Equals(commandInfo.Command, StringComparison.CurrentCultureIgnoreCase)));

            if (command != null) 
            {
                // The connection check runs before the command does, and the result is marked
                // handled so this refusal reaches the caller.
                if ((command.RequiresOpenDevice) && (_alleZo.ConnectionStatus != AlleZoConnectionStatus.Connected))
                {
                    return new CommandExecutionResult()
                    {
                        Success = false,
                        Text = "Failed to execute command, not connected to any device.",
                        Handled = true
                    };
                }

                CommandExecutionResult er;
                
                // Commands without node support never see targetNode, so a target given for them
                // is ignored.
                if (command is INodeConsoleCommand nodeCmd)
                {
                    er = await nodeCmd.ExecuteAsync(commandInfo.ConsoleCommandArgs, targetNode);
                }
                else
                    er = await command.ExecuteAsync(commandInfo.ConsoleCommandArgs);

                // A matched command that reports unhandled has its Success and Text dropped in
                // favour of the generic result below.
                if (er.Handled == true)
                    return er;
            }

            // Reached when no command matched or the matched one left the input unhandled.
            return new CommandExecutionResult()
            {
                Success = true,
                Text = "",
                Handled = false
            };
        }

        /// <summary>
        /// Splits off the first word as the command, then repeatedly consumes tokens from the rest
        /// until nothing is left. Each token is either "-type value", "-type (list)", a bare
        /// "(list)" or a bare word. Trace "watch -n (a, b) -v 5": command "watch"; "-n (a, b) "
        /// yields Type "n", Value "(a,b)"; "-v 5" yields Type "v", Value "5". Empty input returns a
        /// CommandInfo whose Command and argument list are both null.
        /// </summary>
        internal CommandInfo ParseCommandString(string commandString)
        {
            try
            {
                if (commandString.Length > 0)
                {
                    // Limit 2 keeps all the argument text together in split[1] for the loop below.
                    string[] split = commandString.Split(new[] { ' ' }, 2);

                    CommandInfo result = new CommandInfo()
                    {
                        ConsoleCommandArgs = new List<ConsoleCommandArg>(),
                        Command = split[0]
                    };

                    if (split.Length > 1)
                    {
                        string cmds = split[1];

                        // Every branch shortens cmds, so the loop ends once the text is used up.
                        while (cmds.Length > 0)
                        {
                            // Trimming first stops the spaces between tokens from becoming tokens
                            // themselves. A whitespace-only remainder still yields one positional
                            // argument with an empty value.
                            cmds = cmds.TrimStart();
                            if (cmds.StartsWith("-"))
                            {
                                //Read Type
                                string[] cs = cmds.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries);

                                // cs[0] is the option's text up to the next "-", so a ")" anywhere
                                // in it selects the list form.
                                int idx = cs[0].IndexOf(')');
                                if (idx > 0)        //Contains a list?
                                {
                                    // Cutting at ")" and splitting once gives the name and the
                                    // list; spaces are then stripped from the list, so "(a, b)" is
                                    // stored as "(a,b)". Text after the ")" and before the next
                                    // "-" is consumed without becoming an argument.
                                    string[] ss = cs[0].Substring(0, idx + 1).Split(new[] { ' ' }, 2);

                                    result.ConsoleCommandArgs.Add(ss.Length <= 1
                                        ? new ConsoleCommandArg()
                                        {
                                            Type = ss[0],
                                        }
                                        : new ConsoleCommandArg()
                                        {
                                            Type = ss[0],
                                            Value = ss[1].Replace(" ", ""),
                                        });
                                }
                                else
                                {
                                    // Only the second word becomes the value; in "-v 5 6" the
                                    // value is "5" and "6" is consumed along with the option. A
                                    // lone "-v" gives Type "v" with a null Value.
                                    string[] ss = cs[0].Split(' ');
                                    
                                    result.ConsoleCommandArgs.Add(ss.Length <= 1
                                        ? new ConsoleCommandArg()
                                        {
                                            Type = ss[0],
                                        }
                                        : new ConsoleCommandArg()
                                        {
                                            Type = ss[0],
                                            Value = ss[1]
                                        });
                                }

                                //Next cmd
                                cmds = cmds.Substring(cs[0].Length + 1);
                            }
                            else
                            {
                                //Read without a type
                                int idx = cmds.IndexOf(')');
                                // A bare list needs "(" before ")" and before the first space;
                                // "(a, b)" qualifies, but "x (a)" does not, because the space
                                // comes first.
                                int open = cmds.IndexOf('(');
                                int sp = cmds.IndexOf(' ');
                                // When this test fails, the text up to the next space becomes a
                                // positional value, so "(a, b)" would otherwise be split at its
                                // space.
                                if (idx > 0 && open >= 0 && open < idx && (sp < 0 || open < sp))
                                {
                                    string strValue = cmds.Substring(0, idx + 1);

                                    result.ConsoleCommandArgs.Add(new ConsoleCommandArg()
                                    {
                                        Type = null,
                                        Value = strValue.Replace(" ", ""),
                                    });

                                    //Next cmd
                                    cmds = cmds.Substring(idx + 1);
                                }
                                else
                                {
                                    //Child as value
                                    string[] ss = cmds.Split(new[] {' '}, 2);
                                    
                                    // Positional arguments always have a null Type and keep their
                                    // order in the list.
                                    result.ConsoleCommandArgs.Add(new ConsoleCommandArg()
                                    {
                                        Type = null,
                                        Value = ss[0]
                                    });

                                    if (ss.Length > 1)
                                    {
                                        cmds = ss[1];
                                    }
                                    else
                                    {
                                        cmds = string.Empty;
                                    }
                                }

                            }
                        }
                    }
                    return result;
                }
            }
            catch(Exception e)
            {
                // Any parsing exception is logged with the input and turned into null, which
                // ExecuteCommand reports as a handled failure.
                _logger.Error(e, $"Failed parsing commandString: {commandString}");
                return null;
            }

            // Reached only for empty input.
            return new CommandInfo();
        }
        
        /// <summary>
        /// Returns the command it adds, so callers can keep a typed reference.
        /// </summary>
        protected T AddCommand<T>(T command) where T : IConsoleCommand
        {
            this._commands.Add(command);
            return command;
        }
    }

    /// <summary>
    /// Type is null for positional arguments; Value is null for an option given without a value.
    /// </summary>
    public class ConsoleCommandArg
    {
        public string Type { get; set; }
        public string Value { get; set; } = null;
    }
    
    /// <summary>
    /// Command is the first word of the input; the argument list keeps the order in which the
    /// tokens appeared.
    /// </summary>
    internal class CommandInfo
    {
        public string Command { get; set; }
        public List<ConsoleCommandArg> ConsoleCommandArgs { get; set; }
    }
}
