/*
 * Collects every response a watch raises for a fixed duration and answers summary queries over
 * them. The constructor subscribes to the watch, starts it and launches a background timer that
 * ends the watch after the duration. Responses are appended under a lock, and every query works on
 * a copied snapshot, so queries can run while the watch is still adding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Interfaces;
using JalveLor.RalretraParser;

namespace JalveLor.Watches
{
    public class Sampler : ISampler
    {
        private readonly IWatch _watch;
        private readonly int _interval;
        private readonly List<RalretraElement> _responses;
        private readonly CancellationTokenSource _cancelToken;
        private readonly NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();


        public Sampler(IWatch watch, int interval, int duration)
        {
            _responses = new List<RalretraElement>();
            _interval = interval;
            _watch = watch;
            // Subscribing before Start means no response raised right after the watch starts is
            // missed.
            _watch.WatchResponseTriggered += WatchWatchResponseTriggered;
            _watch.Start(_interval);
            _cancelToken = new CancellationTokenSource();

            // Stop cancels this token, which cuts the delay short and ends the watch at once.
            Task.Run(async () =>
            {
                try { await Task.Delay(duration, _cancelToken.Token); }
                catch (OperationCanceledException) { }
                _watch.End();
            });
        }

        public bool IsDone => _watch.IsEnded;

        public int Interval => _interval;

        /// <summary>
        /// On success this returns a double: the ValueAsUInt32 values are widened to long and
        /// averaged, so 3, 5 and 10 give 6. When no response has the parameter, DefaultIfEmpty
        /// supplies a null element, the selector throws, and the exception's message string is
        /// returned.
        /// </summary>
        public object Average(string parameter)
        {
            try
            {
                return Snapshot()
                    .Where(x => x.OutParameters.ContainsKey(parameter))
                    .DefaultIfEmpty()
                    .Average(x => (long)x.OutParameters[parameter].ValueAsUInt32);
            }
            catch (Exception e) { return e.Message; }
        }

        /// <summary>
        /// Returns the smallest ValueAsUInt32 as a uint, or an exception message string, with the
        /// same empty-input result as Average.
        /// </summary>
        public object Min(string parameter)
        {
            try
            {
                return Snapshot()
                    .Where(x => x.OutParameters.ContainsKey(parameter))
                    .DefaultIfEmpty()
                    .Min(x => x.OutParameters[parameter].ValueAsUInt32);
            }
            catch (Exception e) { return e.Message; }
        }

        public object Max(string parameter)
        {
            try
            {
                return Snapshot()
                    .Where(x => x.OutParameters.ContainsKey(parameter))
                    .DefaultIfEmpty()
                    .Max(x => x.OutParameters[parameter].ValueAsUInt32);
            }
            catch (Exception e) { return e.Message; }
        }

        /// <summary>
        /// Returns the whole argument object from the newest response. If there are no responses,
        /// or the newest one lacks the parameter, the exception's message is returned instead.
        /// </summary>
        public object Last(string parameter)
        {
            try
            {
                return Snapshot().Last().OutParameters[parameter];
            }
            catch (Exception e) { return e.Message; }
        }

        /// <summary>
        /// Every response must carry the parameter; otherwise the lookup exception is logged and an
        /// empty array comes back. With no responses at all, the result holds one default element.
        /// </summary>
        public RalretraArgument[] All(string parameter)
        {
            try
            {
                return Snapshot()
                    .Select(c => c.OutParameters[parameter])
                    .DefaultIfEmpty()
                    .ToArray();
            }
            catch (Exception e)
            {
                _log.Error(e);
                return Array.Empty<RalretraArgument>();
            }
        }

        public void Stop()
        {
            try
            {
                _cancelToken.Cancel();
            }
            catch (Exception e)
            {
                _log?.Error(e);
            }

        }

        private void WatchWatchResponseTriggered(object sender, RalretraElement e)
        {
            // The events come from the watch's background loop, so access to the list is locked.
            lock (_responses) _responses.Add(e);
        }

        private List<RalretraElement> Snapshot()
        {
            lock (_responses) return _responses.ToList();
        }
    }
}
