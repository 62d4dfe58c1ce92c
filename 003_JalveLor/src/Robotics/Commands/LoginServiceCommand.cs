/*
 * Runs the "loginservice" console command, a service-level login to the whole connection or to one
 * named node. ExecuteAsync resolves the mower and the optional target node. It then clears
 * _latestErrorMessage and hooks OnLoginFailed into both the mower's security object and the login
 * handler before logging in, so a failure reason either reports is stored there.
 * GetAndPrintLoginMessage builds the message from that stored reason. Everything runs
 * synchronously and every result is marked handled.
 */
using JalveLor.Interfaces;
using JalveLor.Linking;
using JalveLor.Robotics.MowerInterface;

namespace JalveLor.Robotics.Commands
{
    public class LoginServiceCommand : INodeConsoleCommand
    {
        public List<string> Name { get; } = new List<string> {"loginservice"};
        public string Description { get => "loginservice"; }
        public bool RequiresOpenDevice => true;

        private readonly AlleZo.AlleZo _alleZo;
        private readonly IConsoleBuffer _console;
        private readonly Func<IMower> _getMowerInterface;
        private readonly RoboticsLoginHandler _loginHandler;
        /// <summary>
        /// Written by the failure callback during a login and read by the message builder
        /// afterwards; it is reset to null at the start of each run.
        /// </summary>
        private string _latestErrorMessage;

        public LoginServiceCommand(AlleZo.AlleZo alleZo, IConsoleBuffer console, Func<IMower> getMowerInterface, RoboticsLoginHandler loginHandler)
        {
            this._alleZo = alleZo;
            this._console = console;
            this._getMowerInterface = getMowerInterface;
            this._loginHandler = loginHandler;
        }

        /// <summary>
        /// Awaits the node overload with no target, so the login goes to the whole connection.
        /// </summary>
        public async Task<CommandExecutionResult> ExecuteAsync(List<ConsoleCommandArg> arguments)
        {
            return await ExecuteAsync(arguments, null);
        }
        
        /// <summary>
        /// Not async: every path wraps its result in Task.FromResult, so an exception from node
        /// lookup or login is thrown from the call itself, not stored in the task.
        /// </summary>
        public Task<CommandExecutionResult> ExecuteAsync(List<ConsoleCommandArg> arguments, string targetNodeName)
        {
            bool useInternalPrint = _console != null;
            IMower mower = this._getMowerInterface();
            
            // Handled true, so the interpreter reports this failure rather than its generic success.
            if ((_alleZo == null) || (mower == null))
            {
                _latestErrorMessage = "No mower connected";
                return Task.FromResult(new CommandExecutionResult()
                {
                    Success = false,
                    Text = _latestErrorMessage,
                    Handled = true
                });
            }
            DeviceNode node = null;

            if (targetNodeName != null)
            {
                // Every entry in Nodes must be a DeviceNode, or Cast throws; the name match is
                // case-sensitive.
                node = _alleZo.LinkHost.Nodes.Cast<DeviceNode>()
                    .FirstOrDefault(n => n.Name == targetNodeName);
                if (node == null)
                    return Task.FromResult(new CommandExecutionResult()
                    {
                        Success = false,
                        Text = $"{targetNodeName} is not a valid node.",
                        Handled = true
                    });
            }
                    
            // The reset must come before the login, or a failure without a callback would report a
            // stale reason.
            _latestErrorMessage = null;
            mower.Security.OnLoginFailed = OnLoginFailed;
            // Both failure sources point at the same method, so whichever reports last decides the
            // message.
            _loginHandler.OnLoginFailed = OnLoginFailed;
            bool loginSuccessful;
            if (node != null)
            {
                // Both login calls return their answer synchronously, so the whole flow finishes
                // before the task is returned.
                loginSuccessful = node.LoginService();
            }
            else
            {
                loginSuccessful = _alleZo.LoginService();
            }

            string loginMessage = GetAndPrintLoginMessage(loginSuccessful, node);
            return Task.FromResult(loginSuccessful
                ? new CommandExecutionResult() {Handled = true, Success = true, Text = useInternalPrint?string.Empty:loginMessage }
                : new CommandExecutionResult() { Handled = true, Success = false, Text = useInternalPrint?string.Empty:loginMessage });
        }

        private void OnLoginFailed(string reason)
        {
            this._latestErrorMessage = reason;
        }

        /// <summary>
        /// A failed whole-connection login with no reported reason reads "Login service failed:
        /// Unknown error", and that fallback stays stored until the next run. Success is printed as
        /// Info and failure as Error.
        /// </summary>
        private string GetAndPrintLoginMessage(bool loginSuccessful, INode node = null)
        {
            string message;
            if (loginSuccessful)
            {
                message = node != null ? $"Login service to {node.Name} successful!" : "Login service successful";
            }
            else
            {
                if (_latestErrorMessage == null)
                    _latestErrorMessage = "Unknown error";

                message = node != null ? $"Login service to {node.Name} failed: {_latestErrorMessage}" : $"Login service failed: {_latestErrorMessage}";
            }

            ElementType elementType = loginSuccessful ? ElementType.Info : ElementType.Error;
            this._console?.AddText(message, elementType, true);

            return message;
        }
    }
}
