/*
 * Implements a watch that does not poll. Responses arrive through Update and are re-raised as
 * WatchResponseTriggered. Start and End only flip the running flag and the watch state, then raise
 * the matching events. The StateChanged handler set up in the constructor turns a disabled
 * WatchState into WatchFailed carrying the state's Text, and an enabled one into WatchResumed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using JalveLor.Linking;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Watches
{
    public class BroadcastEventWatch : IWatch
    {
        private bool _ended;
        private CancellationTokenSource _cancelToken;
        private readonly NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        public int Interval { get; private set; } = 500;
        public List<string> Arguments { get; set; } = new List<string>();

        public BroadcastEventWatch(string name, string ralretraCommand, INode node) {
            Name = name;
            Device = node;
            RalretraCommand = ralretraCommand;
            WatchState = new WatchState();
            WatchModel = WatchModel.FromWatch(this);
            // The handler casts the sender directly, so a sender that is not a WatchState throws
            // InvalidCastException.
            WatchState.StateChanged += new EventHandler((object sender, EventArgs args) =>
            {
                var bindable = (WatchState)sender;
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
        public WatchModel WatchModel { get; }

        public int Id { get; set; }
        public string RalretraCommand { get; }
        public WatchState WatchState { get; }
        public IAlleZo Device { get; private set; }
        public bool Enabled => WatchState.Enabled;
        public string Name { get; }
        public bool IsEnded => _ended;

        /// <summary>
        /// Forwards the element to WatchResponseTriggered subscribers synchronously on the caller's
        /// thread, whether or not the watch has been started.
        /// </summary>
        public void Update(RalretraElement ralretraElement) { 
            FireWatchResponseTriggered(ralretraElement);
        }
        public void Start(int interval)
        {
            // A token that is still live means a previous Start was never ended, so End runs first
            // and subscribers see WatchEnded before the new WatchResumed.
            if (_cancelToken != null && !_cancelToken.IsCancellationRequested) End();
            Interval = interval;
            _cancelToken = new CancellationTokenSource();
            _ended = false;
            WatchState.Enabled = true;
            FireWatchResumed();
        }

        /// <summary>
        /// Each call raises WatchEnded, including repeated calls on an already ended watch. An
        /// exception from Cancel is logged and does not stop the ended flag from being set.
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

            _ended = true;
            FireWatchEnded();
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
