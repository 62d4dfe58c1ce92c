using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Net;
using JalveLor.Exceptions;
using JalveLor.Statistics;
using JalveLor.Interfaces;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.Cloud.Devices;

namespace JalveLor.Robotics.Cloud
{
    /// <summary>
    /// Static facade over one DeviceSyncService instance; every member except Initialize assumes
    /// Initialize ran first.
    /// </summary>
    public static class DeviceSync
    {
        /// <summary>
        /// Adapts the static User property to the credentials provider, so the service always reads
        /// the current User at call time, not the one given to Initialize.
        /// </summary>
        private class UserProfileWorkaroundProvider : IUserCredentialsProvider
        {
            public Task<IUserCredentials> GetUserCredentialsAsync()
            {
                // Returns a null credential when User is null or not an IUserCredentials.
                return Task.FromResult(User as IUserCredentials);
            }
        }

        private static DeviceSyncService? _deviceSyncService;
        public const string ConflictsFolder = "conflicts";
        public const string RejectsFolder = "rejected";
        public static event EventHandler<string>? FileUploaded;
        /// <summary>
        /// Event triggered before a file is deleted after being moved to cloud folder
        /// (on the offchance of requiring future code for other things to be done before the file is deleted)
        /// </summary>
        public static event EventHandler<string>? BeforeFileDeleted;
        public static event EventHandler<string>? FileRejected;
        public static event EventHandler<string>? FileConflict;

        public static Exception? LatestException => _deviceSyncService?.LatestException;
        public static bool Initialized { get; private set; }

        public static bool IsRunning => _deviceSyncService?.IsRunning ?? false;
        public static UserProfile? User { get; set; }

        /// <summary>
        /// Block and wait for an upload to trigger. Useful for acceptance testing.
        /// </summary>
        public static WaitHandle? WaitForUploadHandle => _deviceSyncService?.WaitForUploadHandle;

        /// <summary>
        /// Run sync now, but do not effect the startup/stop state of the background timer.
        /// </summary>
        /// <returns></returns>
        public static Task RunNowAsync()
        {
            return _deviceSyncService.RunNowAsync();
        }

        /// <summary>
        /// Uses an in-memory MockBlobStorage, so files are not sent to real cloud storage by this
        /// overload.
        /// </summary>
        public static void Initialize(string directory, UserProfile? user, ITestCaseStatisticsCollector? testCaseStatisticsCollector = null)
        {
            Initialize(directory, new MockBlobStorage(), user, testCaseStatisticsCollector, null);
        }

        /// <summary>
        /// Initialize the device sync service
        /// </summary>
        /// <param name="directory">Your directory path for data files</param>
        /// <param name="blobs">Your blobstorage to upload to</param>
        /// <param name="user">User credentials for authenticating with strength test</param>
        /// <param name="testCaseStatisticsCollector"><see cref="ITestCaseStatisticsCollector"/></param>
        public static void Initialize(string directory, IBlobStorage blobs,
            UserProfile? user,
            ITestCaseStatisticsCollector? testCaseStatisticsCollector = null,
            IDeviceManagementService? deviceManagementService = null)
        {
            User = user;
            // Calling Initialize again replaces the service without disposing or stopping the
            // previous one.
            _deviceSyncService = new DeviceSyncService(directory,
                new UserProfileWorkaroundProvider(),
                deviceManagementService,
                blobs,
                testCaseStatisticsCollector);

            // Relaying through lambdas lets subscribers attach to the static events once and keep
            // receiving them across re-initialization.
            _deviceSyncService.FileUploaded += (s, e) => { FileUploaded?.Invoke(s, e); };
            _deviceSyncService.FileConflict += (s, e) => { FileConflict?.Invoke(s, e); };
            _deviceSyncService.FileRejected += (s, e) => { FileRejected?.Invoke(s, e); };
            _deviceSyncService.BeforeFileDeleted += (s, e) => { BeforeFileDeleted?.Invoke(s, e); };
            Initialized = true;
        }

        public static void Start()
        {
            _deviceSyncService.Start();
        }

        public static Task<bool> WriteAsync<T>(T deviceData, string writeFolder = "") where T : IResourceContainer
        {
            return _deviceSyncService.WriteAsync<T>(deviceData, writeFolder);
        }

        public static void AddFormat(IEntryWriter writer)
        {
            _deviceSyncService.AddFormat(writer);
        }

        public static void Stop()
        {
            _deviceSyncService.Stop();
        }

        /// <summary>
        /// Sets the field to null, so any later call except Initialize throws
        /// NullReferenceException.
        /// </summary>
        internal static void Clear()
        {
            _deviceSyncService.Dispose();
            _deviceSyncService = null;
        }
    }
}
