/*
 * Runs the "login" console command, an advanced login to the whole connection or to one named
 * node. ExecuteAsync stops early if no mower is present, or if a MowerG4 on Windows finds
 * CloudServiceWatcher offline, or if the target node is unknown. It then clears _errorMessage and
 * hooks OnLoginFailed into both the mower's security object and the login handler, so a failure
 * reason from either lands there. Logins on a mower with a positive blocked time are refused;
 * otherwise the login runs and GetAndPrintLoginMessage builds the message from that shared field.
 * Every result is marked handled.
 */
using System.Runtime.InteropServices;
using JalveLor.Interfaces;
using JalveLor.Linking;
using JalveLor.Robotics.Cloud;
using JalveLor.Robotics.MowerInterface;
using JalveLor.Robotics.MowerInterface.G4;
using static System.Runtime.InteropServices.RuntimeInformation;
using MowerG4 = JalveLor.Robotics.MowerInterface.G4.MowerG4;

namespace JalveLor.Robotics.Commands
{
    public class LoginAdvancedCommand : INodeConsoleCommand
    {
        public List<string> Name { get; } = new List<string> {"login"};
        public string Description { get => "login"; }
        public bool RequiresOpenDevice => true;

        private readonly AlleZo.AlleZo _alleZo;
        private readonly IConsoleBuffer _console;
        private readonly Func<IMower> _getMowerInterface;
        private readonly RoboticsLoginHandler _loginHandler;
        /// <summary>
        /// Shared by ExecuteAsync, the failure callback and the message builder; it holds the
        /// reason for the most recent failure, and the last callback to fire wins.
        /// </summary>
        private string _errorMessage;

        public LoginAdvancedCommand(AlleZo.AlleZo alleZo, IConsoleBuffer console, Func<IMower> getMowerInterface, RoboticsLoginHandler loginHandler)
        {
            this._alleZo = alleZo;
            this._console = console;
            this._getMowerInterface = getMowerInterface;
            this._loginHandler = loginHandler;
        }

        /// <summary>
        /// Targets the whole connection, not a single node.
        /// </summary>
        public Task<CommandExecutionResult> ExecuteAsync(List<ConsoleCommandArg> arguments)
        {
            return ExecuteAsync(arguments, null);
        }

        public async Task<CommandExecutionResult> ExecuteAsync(List<ConsoleCommandArg> arguments, string targetNodeName)
        {
            // With a console, the message is printed there and the returned Text is empty; without
            // one, the message is returned in Text instead.
            bool useInternalPrint = _console != null;
            IMower mower = this._getMowerInterface();
            
            // Handled true keeps the interpreter from swapping this failure for its generic success result.
            if ((_alleZo == null) || (mower == null))
            {
                _errorMessage = "No mower connected";
                return new CommandExecutionResult()
                {
                    Success = false,
                    Handled = true,
                    Text = this._errorMessage,
                };
            }

            // The internet check applies only to a MowerG4 on Windows; on other platforms or
            // mowers the login goes ahead without it.
            if (mower is MowerG4 && IsOSPlatform(OSPlatform.Windows) && !CloudServiceWatcher.IsOnline)
            {
                _console?.LogWarning("Skipping login advanced, no internet access");
                return new CommandExecutionResult()
                {
                    Success = false,
                    Handled = true,
                    Text = "Cannot login advanced to mower because of no internet access"
                };
            }

            DeviceNode node = null;

            if (targetNodeName != null)
            {
                // Every entry in Nodes must be a DeviceNode, since Cast throws on any other type;
                // names are compared case-sensitively.
                node = _alleZo.LinkHost.Nodes.Cast<DeviceNode>()
                    .FirstOrDefault(n => n.Name == targetNodeName);
                if (node == null)
                    return new CommandExecutionResult()
                    {
                        Success = false,
                        Text = $"{targetNodeName} is not a valid node.",
                        Handled = true
                    };
            }

            // Cleared before the callbacks are hooked, so a reason left over from an earlier run
            // is not reported for this one.
            _errorMessage = null;
            // Plain assignment replaces any callback set earlier, so after a run both sources
            // report to this command until something else reassigns them.
            mower.Security.OnLoginFailed = OnLoginFailed;
            _loginHandler.OnLoginFailed = OnLoginFailed;
            bool loginSuccessful;

            TimeSpan? blockedTime = await mower.Security.GetBlockedTime();

            // A null or zero time means the mower is not blocked. A blocked refusal carries no
            // Text, so without a console the caller gets an empty message.
            if ((blockedTime.HasValue) && (blockedTime > TimeSpan.Zero))
            {
                this._console?.LogError($"Cannot login because the mower is blocked ({blockedTime.Value})");
                    
                return new CommandExecutionResult()
                {
                    Success = false,
                    Handled = true
                };
            }
            
            if (node != null)
            {
                // The node login returns its answer directly, while the whole-connection login is
                // awaited.
                loginSuccessful = node.LoginAdvanced();
            }
            else
            {
                loginSuccessful = await _alleZo.LoginAdvancedAsync();
            }

            string loginMessage = GetAndPrintLoginMessage(loginSuccessful, node);
            return loginSuccessful
                ? new CommandExecutionResult() { Handled = true, Success = true, Text = useInternalPrint?string.Empty:loginMessage }
                : new CommandExecutionResult() { Handled = true, Success = false, Text = useInternalPrint?string.Empty:loginMessage };
        }

        private void OnLoginFailed(string reason)
        {
            this._errorMessage = reason;
        }

        /// <summary>
        /// Failing on node "X" with no reported reason gives "Login advanced to X failed: Unknown
        /// error". That fallback stays in _errorMessage until the next run clears it. Success is
        /// printed as Info and failure as Error.
        /// </summary>
        private string GetAndPrintLoginMessage(bool loginSuccessful, INode node = null)
        {
            string message;
            if (loginSuccessful)
            {
                message = node != null ? $"Login advanced to {node.Name} successful!" : "Login advanced successful";
            }
            else
            {
                if (_errorMessage == null)
                    _errorMessage = "Unknown error";

                message = node != null ? $"Login advanced to {node.Name} failed: {_errorMessage}" : $"Login advanced failed: {_errorMessage}";
            }

            ElementType elementType = loginSuccessful ? ElementType.Info : ElementType.Error;
            this._console?.AddText(message, elementType, true);

            return message;
        }
    }
}
