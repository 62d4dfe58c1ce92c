/*
 * Polls a COM object's IsConnectedToInternet property on a background task every PingMilliseconds
 * and raises ConnectionChanged only when the reading differs from the stored state. Init must run
 * first: it stops a live loop, seeds the state, creates the COM object from the CLSID constant and
 * starts polling. Stop cancels the shared token, which wakes the loop's delay so it reports
 * offline and exits. UseOffline reports offline at once and ends the loop at its next check.
 */
using System;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Exceptions;

namespace JalveLor.Robotics.Cloud
{
    [SupportedOSPlatform("windows")]
    public static class CloudServiceWatcher
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private const string NetworkListManagerComGuid = "DCB00C01-570F-4A9B-8D69-199FDBA5723B";
        private static dynamic? _networkListManager;
        private static bool _useOffline = false;
        /// <summary>
        /// Null before any state is set, and neither true nor false equals null, so the first
        /// report then always raises ConnectionChanged.
        /// </summary>
        private static bool? _isOnline;
        private static CancellationTokenSource? _cancel;

        public static event EventHandler<bool>? ConnectionChanged;
        /// <summary>
        /// Get the latest known status of the cloud online status
        /// </summary>
        public static bool IsOnline => _isOnline ?? false;

        /// <summary>
        /// How long to wait between pings
        /// </summary>
        public static int PingMilliseconds { get; set; }

        public static void UseOffline()
        {
            _useOffline = true;
            // Raise an initial event, as no more events will be fired when using offline
            OnConnectionChanged(false);
        }

        /// <summary>
        /// Initialize the cloud service watcher
        /// </summary>
        /// <param name="pingMilliseconds">ping periode</param>
        /// <param name="assumeOnlineAtStart">Assume we are online when starting</param>
        /// <exception cref="JalveLorException"></exception>
        public static void Init(int pingMilliseconds = 5000, bool assumeOnlineAtStart = false)
        {
            // A source from an earlier Init that is still live is cancelled and disposed before a
            // new one replaces it, so two polling loops do not run side by side.
            if (_cancel != null && !_cancel.IsCancellationRequested)
            {
                Stop();
            }

            // Seeds the value that polls are compared with. With assumeOnlineAtStart false, a
            // first poll reading false raises no event, while one reading true does.
            _isOnline = assumeOnlineAtStart;
            _cancel = new CancellationTokenSource();

            // Create an instance of the Network List Manager
            var networkListManagerType = Type.GetTypeFromCLSID(Guid.Parse(NetworkListManagerComGuid));
            _networkListManager = networkListManagerType == null ? null : Activator.CreateInstance(networkListManagerType);

            // Throwing here leaves the new _cancel in place but starts no loop, so IsOnline keeps
            // the seeded value.
            if (networkListManagerType == null || _networkListManager == null)
            {
                throw new JalveLorException($"Failed to create a COM object for INetworkListManager ({NetworkListManagerComGuid})");
            }

            PingMilliseconds = pingMilliseconds;

            StartWatcher();
        }

        [Obsolete("Starting CloudServiceWatcher with a ping URL is deprecated, use Init(int) instead", true)]
        public static void Init(string pingUrl, int pingMilliseconds = 5000)
        {
            Init(pingMilliseconds);
        }

        /// <summary>
        /// Stop the cloud services watcher
        /// </summary>
        public static void Stop()
        {
            // Stop the ping task
            if (_cancel != null)
            {
                _cancel.Cancel();
                _cancel.Dispose();
            }
        }

        private static void StartWatcher()
        {
            // Periodically ping for internet connection
            Task.Run(async () =>
            {
                try
                {
                    while (!_cancel!.IsCancellationRequested && !_useOffline)
                    {
                        var begin = DateTime.Now;
                        try
                        {
                            // A null COM object or any reading that is not true counts as offline.
                            // A COM call that throws is reported as offline, and its exception is
                            // logged.
                            OnConnectionChanged(_networkListManager?.IsConnectedToInternet == true);
                        }
                        catch (Exception ex)
                        {
                            OnConnectionChanged(false, ex);
                        }

                        var end = DateTime.Now;
                        // Subtracts the poll's own duration so rounds start about PingMilliseconds
                        // apart. With 5000 and a 120 ms poll, the wait is 4880 ms. A 6000 ms poll
                        // gives -1000, which is clamped to 0 because Task.Delay rejects negative
                        // values other than -1.
                        var left = PingMilliseconds - (end - begin).TotalMilliseconds;
                        if (left < 0)
                        {
                            left = 0;
                        }

                        try
                        {
                            await Task.Delay(Convert.ToInt32(left), _cancel.Token);
                        }
                        catch (TaskCanceledException)
                        {
                            // Cancellation from Stop arrives here, and the loop reports offline
                            // before it exits.
                            OnConnectionChanged(false);
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("CloudServiceWatcher failed");
                    _logger.Error(ex);
                    OnConnectionChanged(false, ex);
                }
            });
        }

        private static void OnConnectionChanged(bool online, Exception? ex = null)
        {
            // Repeated readings are dropped, so listeners and the log see only transitions, not
            // every poll.
            if (online == _isOnline)
            {
                return;
            }

            var state = online ? "online" : "offline";
            if (ex?.Message != null)
            {
                _logger.Error($"Cloud services connection state changed to {state}. {ex.Message}");
                _logger.Error(ex);
            }
            else
            {
                _logger.Info($"Cloud services connection state changed to {state}");
            }

            _isOnline = online;

            // The sender is null because the class is static. Listeners run on whichever thread
            // reports: the polling task, or the thread that called UseOffline.
            ConnectionChanged?.Invoke(null, online);
        }
    }
}
