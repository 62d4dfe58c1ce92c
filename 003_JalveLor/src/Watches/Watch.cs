/*
 * Polls a device by sending a fixed command on a background loop at a set interval, raising
 * WatchResponseTriggered with each reply. Start launches the loop with a fresh cancellation source
 * and End cancels it. IsEnded starts true so the first Start goes through, and a Start on a
 * running watch is ignored. Send failures are written into WatchState, whose StateChanged handler
 * from the constructor turns them into WatchFailed and a later success into WatchResumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Linking;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Watches
{
    public class Watch : IWatch
    {
        private CancellationTokenSource _cancelToken;
        private readonly NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        public List<string> Arguments { get; set; } = new List<string>();
        public IAlleZo Device { get; }
        public string NodeName { get; }
        public bool Enabled => WatchState.Enabled;
        public int Interval { get; private set; }
        public string Name => RalretraCommand;
        public RalretraElement Response { get; private set; }
        public WatchModel WatchModel { get; }
        public DateTime LatestExecutionTime { get; set; }
        public int Id { get; set; }
        public string RalretraCommand { get; }
        public WatchState WatchState { get; }
        public bool IsEnded { get; private set; } = true;

        public Watch(string ralretraCommand, IAlleZo alleZo, string nodeName = null, int interval = 500)
        {
            NodeName = nodeName;
            Device = alleZo;
            Interval = interval;
            RalretraCommand = ralretraCommand;
            WatchState = new WatchState();
            WatchModel = WatchModel.FromWatch(this);

            WatchState.StateChanged += new EventHandler((object sender, EventArgs args) =>
            {
                // A sender that is not a WatchState is logged and ignored rather than throwing.
                var bindable = sender as WatchState;
                if (bindable == null)
                {
                    _log.Error("Incoming object was not of type WatchState");
                    return;
                }

                if (!bindable.Enabled)
                {
                    FireWatchFailed(bindable.Text);
                    return;
                }
                FireWatchResumed();
            });
        }

        public event EventHandler<string> WatchFailed;
        public event EventHandler WatchResumed;
        public event EventHandler WatchEnded;
        public event EventHandler<RalretraElement> WatchResponseTriggered;
        public event EventHandler WatchPaused;

        /// <summary>
        /// A new interval is not applied while the watch is running; End must be called first to
        /// change it.
        /// </summary>
        public void Start(int interval)
        {
            if (!IsEnded)
            {
                _log.Info("Watch: " + Name + " is already running");
                return;
            }

            Interval = interval;
            _cancelToken = new CancellationTokenSource();
            IsEnded = false;
            WatchState.Enabled = true;
            Execute();
        }

        /// <summary>
        /// Cancelling stops the loop at its next check or cuts its current delay short. WatchEnded
        /// is raised on every call.
        /// </summary>
        public void End()
        {
            try
            {
                _cancelToken?.Cancel();
            }
            catch (Exception e)
            {
                _log?.Error(e);
            }

            IsEnded = true;
            FireWatchEnded();
        }

        /// <summary>
        /// Returns at once while the loop runs on the thread pool. The token is captured locally,
        /// so this loop keeps watching its own source even after a later Start replaces the field.
        /// </summary>
        private void Execute()
        {
            var token = _cancelToken.Token;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    var observedDevice = Device;

                    // The named node is looked up in the device's link host on every pass, so a
                    // node that appears later is picked up. While the node is missing, the pass
                    // sends nothing.
                    if (NodeName != null)
                    {
                        INode node = Device.LinkHost.Nodes.FirstOrDefault(n => n.Name == NodeName);
                        if (node == null) { _log.Warn("Could not find node: " + NodeName); }
                        observedDevice = node;
                    }

                    if (observedDevice != null)
                    {
                        // An exception from SendAsync disables the watch state for that pass and the
                        // loop carries on.
                        try
                        {
                            // Each send uses the device's own ResponseTimeout and receives the
                            // loop token.
                            RalretraElement ralretraElement = await observedDevice.SendAsync(RalretraCommand, token, observedDevice.ResponseTimeout).ConfigureAwait(false);
                            Response = ralretraElement;
                            LatestExecutionTime = DateTime.Now;
                            WatchState.Text = string.Empty;
                            WatchState.Enabled = true;
                            FireWatchResponseTriggered(Response);
                        }
                        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
                        catch (Exception e)
                        {
                            _log.Error(e);
                            WatchState.Text = e.Message;
                            WatchState.Enabled = false;
                        }
                    }

                    // The delay token fires either when End cancels the loop or when Interval
                    // milliseconds have passed, so each wait lasts at most one interval. With
                    // Interval 500, a pass takes the send time plus about 500 ms.
                    var intervalCancelToken = CancellationTokenSource.CreateLinkedTokenSource(
                        token, new CancellationTokenSource(Interval).Token);

                    // An Interval of 10 or less skips the wait entirely, and the loop sends again
                    // straight away.
                    if (!intervalCancelToken.IsCancellationRequested && Interval > 10)
                    {
                        try
                        {
                            await Task.Delay(Interval, intervalCancelToken.Token).ConfigureAwait(false);
                        }
                        catch (TaskCanceledException) { }
                    }
                }
            }, _cancelToken.Token).ConfigureAwait(false);
        }

        private void FireWatchFailed(string e)
        {
            WatchFailed?.Invoke(this, e);
        }

        private void FireWatchResumed()
        {
            WatchResumed?.Invoke(this, new EventArgs());
        }

        private void FireWatchEnded()
        {
            WatchEnded?.Invoke(this, new EventArgs());
        }

        private void FireWatchResponseTriggered(RalretraElement e)
        {
            WatchResponseTriggered?.Invoke(this, e);
        }
    }
}
