/*
 * Static entry point that holds one shared DeviceManagementService and forwards every call to it
 * with its arguments unchanged. Initialize must run first, because each forwarding member
 * dereferences the stored instance, so calling one beforehand throws a NullReferenceException.
 * Calling Initialize again replaces the instance for all later calls, so every caller in the
 * process shares whichever service was set last.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Robotics.Models.Snapshot.DeviceInformation;

namespace JalveLor.Robotics.Cloud.Devices
{
    public static class DeviceManagement
    {
        /// <summary>
        /// Set only by Initialize and null until then, which is exactly what IsInitialized reports.
        /// </summary>
        private static DeviceManagementService _instance;

        /// <summary>
        /// Lets callers check whether Initialize has run before using the forwarding members, which
        /// would otherwise fail on the null instance.
        /// </summary>
        public static bool IsInitialized => _instance != null;

        /// <summary>
        /// Builds a new service from the base URL and optional HttpClient; a null client is handed
        /// on as is, and any previous instance is dropped here without being disposed.
        /// </summary>
        public static void Initialize(string url = "https://devicecloud.example/devices/", HttpClient httpClient = null)
        {
            _instance = new DeviceManagementService(url, httpClient);
        }

        /// <summary>
        /// Pattern for every member below: an expression-bodied call to the same-named method on
        /// the shared instance, returning its task directly without awaiting or catching, so
        /// results and faults come from the service unchanged.
        /// </summary>
        public static Task<IReadOnlyDictionary<string, string>> UpdateAttributesAsync(UserProfile user, IReadOnlyDictionary<string, string> fingerprint, IReadOnlyDictionary<string, string> attributes, CancellationToken cancel) => _instance.UpdateAttributesAsync(user, fingerprint, attributes, cancel);

        public static Task<bool> PingAsync(UserProfile user, CancellationToken cancel) => _instance.PingAsync(user, cancel);

        public static Task<string> GetDevicePropertyAsync(UserProfile user, Newtonsoft.Json.Linq.JObject query, string property, CancellationToken cancel) => _instance.GetDevicePropertyAsync(user, query, property, cancel);

        /// <summary>
        /// The cast to IUserCredentials decides at compile time which service overload is bound for
        /// this JSON query lookup.
        /// </summary>
        public static Task<DeviceRecord> GetDeviceRecordAsync(UserProfile user, Newtonsoft.Json.Linq.JObject query, CancellationToken cancel) => _instance.GetDeviceRecordAsync((IUserCredentials)user, query, cancel);

        /// <summary>
        /// Same overload choice as above, but the device is looked up by a Fingerprint model rather
        /// than by a JSON query object.
        /// </summary>
        public static Task<DeviceRecord> GetDeviceRecordAsync(UserProfile user, Models.Snapshot.DeviceInformation.Fingerprint fingerprint, CancellationToken cancel) => _instance.GetDeviceRecordAsync((IUserCredentials)user, fingerprint, cancel);

        public static Task<IReadOnlyDictionary<string, string>> GetDevicePropertiesAsync(UserProfile user, Newtonsoft.Json.Linq.JObject query, CancellationToken cancel) => _instance.GetDevicePropertiesAsync(user, query, cancel);

        public static Task<IReadOnlyCollection<DeviceIdentification>> FindDevicesIdentificationBySerialNumbersAsync(List<int> serialNumbers, UserProfile user, CancellationToken cancellationToken) => _instance.FindDevicesIdentificationBySerialNumbersAsync(serialNumbers, user, cancellationToken);

        public static Task<IEnumerable<MinimalTestRecord>> GetRecordsAsync(UserProfile user, string propertyFilter, string value, int maxCount, bool orderByDesc, CancellationToken cancel) => _instance.GetRecordsAsync(user, propertyFilter, value, maxCount, orderByDesc, cancel);

        public static Task<IEnumerable<MinimalTestRecord>> GetDeviceRecordsAsync(UserProfile user, string serialNumber, CancellationToken cancel, bool getRecordReference = false) => _instance.GetDeviceRecordsAsync(user, serialNumber, cancel, getRecordReference);

        /// <summary>
        /// The defaults count 0 and sources null are passed to the service as given; their meaning
        /// is decided there, not here.
        /// </summary>
        public static Task<List<TestResult>> GetTestResults(UserProfile user, string serialNumber, CancellationToken cancel, int count = 0, string[] sources = null) => _instance.GetTestResults(user, serialNumber, cancel, count, sources);

        public static Task<SnapshotModel> GetSnapshotAsync(UserProfile user, string serialNumber, string snapshotId, CancellationToken cancel) => _instance.GetSnapshotAsync(user, serialNumber, snapshotId, cancel);

        public static Task<List<SnapshotModel>> GetSnapshotsAsync(UserProfile user, string serialNumber, CancellationToken cancel, int count = 0) => _instance.GetSnapshotsAsync(user, serialNumber, cancel, count);

        public static Task<List<SnapshotModel>> GetSampleSnapshotsAsync(UserProfile user, string serialNumber, DateTime from, DateTime to, int count, CancellationToken cancel) => _instance.GetSampleSnapshotsAsync(user, serialNumber, from, to, count, cancel);

        public static Task SendSnapshotAsync(UserProfile user, SnapshotModel snapshot, CancellationToken cancel) => _instance.SendSnapshotAsync(user, snapshot, cancel);

        public static Task<int> DecryptPinAsync(UserProfile user, string serialNumber, string encryptedPin, CancellationToken cancel) => _instance.DecryptPinAsync(user, serialNumber, encryptedPin, cancel);

        public static Task SendRecordAsync(UserProfile user, TestResult result, CancellationToken cancel) => _instance.SendRecordAsync(user, result, cancel);

        /// <summary>
        /// Unlike most members this takes mutable Dictionary arguments and a throwExceptions flag
        /// defaulting to false, all forwarded unchanged.
        /// </summary>
        public static Task<bool> UploadNewRecordAsync(UserProfile user, Dictionary<string, string> defaultFingerprint, Dictionary<string, string> config, string source, CancellationToken cancel, bool throwExceptions = false) => _instance.UploadNewRecordAsync(user, defaultFingerprint, config, source, cancel, throwExceptions);

        public static Task<bool> SetAccessKeyAsync(UserProfile user, IReadOnlyDictionary<string, string> fingerprint, DeviceAccessKey key, string value, CancellationToken cancel) => _instance.SetAccessKeyAsync(user, fingerprint, key, value, cancel);

        public static Task<string> GetAccessKeyAsync(UserProfile user, IReadOnlyDictionary<string, string> fingerprint, DeviceAccessKey key, CancellationToken cancel) => _instance.GetAccessKeyAsync(user, fingerprint, key, cancel);

        /// <summary>
        /// deviceRecordId is optional and is forwarded as null when omitted.
        /// </summary>
        public static Task<List<DeviceChangelogRecord>> GetDeviceChangelogAsync(UserProfile user, string serialNumber, CancellationToken cancellationToken, string deviceRecordId = null) => _instance.GetDeviceChangelogAsync(user, serialNumber, cancellationToken, deviceRecordId);

        /// <summary>
        /// Here the user and cancellation token come last, after the filter arguments, unlike most
        /// members above, so check argument order when calling.
        /// </summary>
        public static Task<IEnumerable<string>> GetRandomSerialNumbersAsync(int deviceType, int deviceVariant, IEnumerable<string> productNumbers, int maxCount, IEnumerable<string> serialNumbersToExclude, UserProfile user, CancellationToken cancellationToken) => _instance.GetRandomSerialNumbersAsync(deviceType, deviceVariant, productNumbers, maxCount, serialNumbersToExclude, user, cancellationToken);
    }
}
