/*
 * Keeps one background loop per instance that probes a connected device with a silent status
 * request and marks the connection lost when a probe times out. Run starts the loop under a lock
 * and Close cancels its token. The loop reads Enabled and Silent on every pass, so changing them
 * needs no restart. Setting Enabled raises AutoDetectChanged only when the value actually changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.RalretraParser;

namespace JalveLor.AlleZo
{
    /// <summary>
    /// While enabled and connected, sends the protocol's status message silently every
    /// IntervalMs. A status message that times out marks the link lost and, when the device's
    /// ReconnectOnTimeout is set, reopens it.
    /// </summary>
    public class AutoDetectConnected : IAutoDetectConnected
    {
        /// <summary>
        /// Each pass waits this long before probing, so the first probe comes two seconds after
        /// Run.
        /// </summary>
        private const int IntervalMs = 2000;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly AlleZo _alleZo;
        private readonly IParser _parser;
        private readonly object _runLock = new object();
        /// <summary>
        /// A token that is non-null and not cancelled means a loop is running; Close cancels it
        /// without clearing it, which lets Run tell that the loop has stopped.
        /// </summary>
        private CancellationTokenSource _cancel;
        private bool _enabled;

        public AutoDetectConnected(AlleZo alleZo, IParser parser)
        {
            _alleZo = alleZo;
            _parser = parser;
        }

        public event EventHandler<bool> AutoDetectChanged;

        public bool Enabled
        {
            get => _enabled;
            // Passes the current Silent value on, so this setter changes only the enabled state.
            set => SetEnabled(value, Silent);
        }

        public bool Silent { get; set; }

        public void SetEnabled(bool enabled, bool silent)
        {
            Silent = silent;
            // Silent is stored even when the enabled state is unchanged.
            if (_enabled == enabled)
            {
                return;
            }

            _enabled = enabled;
            AutoDetectChanged?.Invoke(this, enabled);
        }

        /// <summary>
        /// Starts the watch loop unless one is running; a loop stopped by Close is replaced.
        /// </summary>
        public void Run()
        {
            lock (_runLock)
            {
                if (_cancel != null && !_cancel.IsCancellationRequested)
                {
                    return;
                }

                _cancel = new CancellationTokenSource();
                var token = _cancel.Token;
                Task.Run(() => WatchAsync(token), token);
            }
        }

        public void Close()
        {
            lock (_runLock)
            {
                _cancel?.Cancel();
            }
        }

        private async Task WatchAsync(CancellationToken cancel)
        {
            try
            {
                while (!cancel.IsCancellationRequested)
                {
                    // Cancelling during the delay throws OperationCanceledException, which is
                    // caught below and ends the loop quietly.
                    await Task.Delay(IntervalMs, cancel).ConfigureAwait(false);

                    var statusMessage = _alleZo.Protocol?.RalretraStatusMessage();
                    // An unmet condition skips only this probe, and the loop keeps waiting until
                    // the link is connected and the loaded model can run the status message.
                    if (!_enabled || _alleZo.IsClosed || _alleZo.ConnectionStatus != AlleZoConnectionStatus.Connected
                        || string.IsNullOrEmpty(statusMessage) || _parser.LoadedModel == null || !_parser.CanExecute(statusMessage, _parser.LoadedModel))
                    {
                        continue;
                    }

                    var response = await _alleZo.SendAsync(statusMessage, cancel, silent: true).ConfigureAwait(false);
                    // Only a timeout counts as a lost link; a disable or cancel during the send
                    // leaves the status as it is.
                    if (response.ResponseResult != ResponseResult.Timeout || !_enabled || cancel.IsCancellationRequested)
                    {
                        continue;
                    }

                    // Silent lowers this from Warn to Debug.
                    _logger.Log(Silent ? LogLevel.Debug : LogLevel.Warn, $"No answer to {statusMessage}, connection lost");
                    _alleZo.ConnectionStatus = AlleZoConnectionStatus.NotConnected;

                    if (_alleZo.ReconnectOnTimeout)
                    {
                        // Not this loop's token: reopening closes this loop and starts a new one.
                        await _alleZo.ReconnectAsync(CancellationToken.None).ConfigureAwait(false);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // Any other failure ends the loop after logging, and it stays stopped until Run is
                // called again.
                _logger.Error(e);
            }
        }
    }
}
