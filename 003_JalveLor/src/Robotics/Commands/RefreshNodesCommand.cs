/*
 * Handles the "refresh" command by closing the AlleZo connection, pausing one second and opening
 * it again. It reports success only when the reopen ends in Connected; otherwise the text names
 * the status it reached.
 */
using System.Threading;
using JalveLor.Interfaces;
using JalveLor.AlleZo;

namespace JalveLor.Robotics.Commands
{
    public class RefreshNodesCommand : IConsoleCommand
    {
        public List<string> Name { get; } = new List<string> {"refresh"};
        public string Description { get => "refresh"; }
        public bool RequiresOpenDevice => true;

        private readonly AlleZo.AlleZo _alleZo;

        public RefreshNodesCommand(AlleZo.AlleZo alleZo)
        {
            _alleZo = alleZo;
        }

        public async Task<CommandExecutionResult> ExecuteAsync(List<ConsoleCommandArg> arguments)
        {
            if (_alleZo == null)
            {
                return new CommandExecutionResult()
                {
                    Success = false,
                    Text = "no mower connected",
                    Handled = true
                };
            }

            _alleZo.Close();
            // Thread.Sleep blocks the calling thread for the whole second; nothing is awaited
            // during the pause.
            Thread.Sleep(1000);
            // CancellationToken.None means nothing can cancel the reopen once it has started.
            var res = await _alleZo.OpenAsync(CancellationToken.None);

            return res != AlleZoConnectionStatus.Connected
                ? new CommandExecutionResult()
                {
                    Handled = true, Success = false, Text = $"Refresh failed. Connection status: {res}"
                }
                : new CommandExecutionResult() {Handled = true, Success = true, Text = "Refresh successful"};
        }
    }
}
