using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Robotics.Models.Snapshot.DeviceInformation;

namespace JalveLor.Robotics.Cloud.Devices;

/// <summary>
/// The object mapper mower cloud device management interface, allowing to read and write mower cloud device records.
/// </summary>
public interface IDeviceManagementService
{
    /// <summary>
    /// Updates the attributes of a cloud device record, by searching using a fingerprint.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="fingerprint">The values to search for.</param>
    /// <param name="attributes">The deltas to apply; <c>$set</c> will only overwrite existing named attributes.</param>
    /// <param name="cancel">The cancellation token.</param>
    Task<IReadOnlyDictionary<string, string>>
        UpdateAttributesAsync(IUserCredentials user, IReadOnlyDictionary<string, string> fingerprint,
            IReadOnlyDictionary<string, string> attributes, CancellationToken cancel);

    /// <summary>
    /// Pings the service, blocking until it responds.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="cancel">The cancellation token, if any.</param>
    /// <returns>A value indicating whether the service is available.</returns>
    Task<bool> PingAsync(IUserCredentials user, CancellationToken cancel);

    /// <summary>
    /// Gets a simple property value by query.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="query">The query to search for.</param>
    /// <param name="property">The property to return.</param>
    /// <param name="cancel">The cancellation token, if any.</param>
    Task<string> GetDevicePropertyAsync(IUserCredentials user, JObject query, string property, CancellationToken cancel);

    /// <summary>
    /// Gets a mower's device record from the mower cloud device store.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="query">The query to search for.</param>
    /// <param name="cancel">The cancellation token, if any.</param>
    /// <returns>The found <see cref="DeviceRecord"/>, or <c>null</c> should the query return no records.</returns>
    Task<DeviceRecord> GetDeviceRecordAsync(IUserCredentials user, JObject query, CancellationToken cancel);
        
    /// <summary>
    /// Gets a mower's device record from the mower cloud device store.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="fingerprint">The requested fingerprint.</param>
    /// <param name="cancel">The cancellation token, if any.</param>
    /// <returns>The found <see cref="DeviceRecord"/>, or <c>null</c> should the query return no records.</returns>
    Task<DeviceRecord> GetDeviceRecordAsync(IUserCredentials user, Fingerprint fingerprint, CancellationToken cancel);

    /// <summary>
    /// Gets an arbitrary selection of keys belonging to a mower's device record from the mower cloud device store.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="query">The query to search for.</param>
    /// <param name="cancel">The cancellation token, if any.</param>
    Task<IReadOnlyDictionary<string, string>> GetDevicePropertiesAsync(IUserCredentials user, JObject query,
        CancellationToken cancel);
        
    /// <summary>
    /// Gets a batch of device identification/fingerprint from the mower cloud device store.
    /// </summary>
    /// <param name="serialNumbers">Requested serial numbers.</param>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="cancellationToken">The cancellation token, if any.</param>
    Task<IReadOnlyCollection<DeviceIdentification>> FindDevicesIdentificationBySerialNumbersAsync(List<int> serialNumbers, IUserCredentials user, CancellationToken cancellationToken);

    /// <summary>
    /// Gets registered mower device records, sorted by timestamp.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="propertyFilter">An optional <c>OR</c> filter on a specific property; accepts regex.</param>
    /// <param name="value">The string to match against the filter.</param>
    /// <param name="maxCount">The maximum number of elements to return.</param>
    /// <param name="orderByDesc">Whether to sort descending; <c>false</c> is ascending.</param>
    /// <param name="cancel">The cancellation token, if any.</param>
    Task<IEnumerable<MinimalTestRecord>> GetRecordsAsync(IUserCredentials user, string propertyFilter, string value,
        int maxCount, bool orderByDesc, CancellationToken cancel);

    /// <summary>
    /// Gets a mower's registered cloud device records, sorted by timestamp.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="serialNumber">The serial number to search for.</param>
    /// <param name="cancel">The cancellation token, if any.</param>
    /// <param name="getRecordReference">Whether to return the record ID; used internally</param>
    Task<IEnumerable<MinimalTestRecord>> GetDeviceRecordsAsync(IUserCredentials user, string serialNumber,
        CancellationToken cancel, bool getRecordReference = false);
        
    /// <summary>
    /// Gets a device's test results from the "results" endpoint in mower cloud.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="serialNumber">The serial number to search for.</param>
    /// <param name="cancel">The cancellation token, if any.</param>
    /// <param name="count">Maximum number of records to return.</param>
    /// <param name="sources">The sources to search for. Leave undefined to select all source types. See TestRecord page in mower cloud documentation.</param>
    Task<List<TestResult>> GetTestResults(IUserCredentials user, string serialNumber, CancellationToken cancel, int count = 0, string[] sources=null);

    /// <summary>
    /// Gets a latest (or specific, with ID) mower snapshot from mower cloud.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="serialNumber">The serial number to search for.</param>
    /// <param name="snapshotId">The ID of the snapshot to retrieve. Set to NULL (or empty) to get the latest.</param>
    /// <param name="cancel">The cancellation token, if any.</param>
    Task<SnapshotModel> GetSnapshotAsync(IUserCredentials user, string serialNumber, string snapshotId,
        CancellationToken cancel);

    /// <summary>
    /// Gets multiple mower snapshots from mower cloud.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="serialNumber">The serial number to search for.</param>
    /// <param name="cancel">The cancellation token, if any.</param>
    /// <param name="count">The number of snapshots to read; will read all if set to <c>0</c>.</param>
    Task<List<SnapshotModel>> GetSnapshotsAsync(IUserCredentials user, string serialNumber, CancellationToken cancel,
        int count = 0);

    /// <summary>
    /// Gets a selection of snapshots from mower cloud, over a period of time.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="serialNumber">The serial number to search for.</param>
    /// <param name="from">The database time to fetch from.</param>
    /// <param name="to">The database time to fetch to.</param>
    /// <param name="count">The number of snapshots to read; will auto-select an optimisation setting if set to <c>0</c>.</param>
    /// <param name="cancel">The cancellation token, if any.</param>
    Task<List<SnapshotModel>> GetSampleSnapshotsAsync(IUserCredentials user, string serialNumber, DateTime from, DateTime to,
        int count, CancellationToken cancel);

    /// <summary>
    /// Sends a snapshot to the mower cloud device store.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="snapshot">The <see cref="SnapshotModel"/> to send.</param>
    /// <param name="cancel">The cancellation token, if any.</param>
    Task SendSnapshotAsync(IUserCredentials user, SnapshotModel snapshot, CancellationToken cancel);

    /// <summary>
    /// Decrypts a mower's PIN code using service.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="serialNumber">The mower's serial number.</param>
    /// <param name="encryptedPin">The encrypted PIN code.</param>
    /// <param name="cancel">The cancellation token, if any.</param>
    /// <returns>The service response.</returns>
    Task<int> DecryptPinAsync(IUserCredentials user, string serialNumber, string encryptedPin, CancellationToken cancel);
        
    /// <summary>
    /// Sends a test report to the cloud service.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="result">The test result object.</param>
    /// <param name="cancel">The cancellation token, if any.</param>
    Task SendRecordAsync(IUserCredentials user, TestResult result, CancellationToken cancel);

    /// <summary>
    /// Uploads and creates a new device record from a device's fingerprint.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="defaultFingerprint">The default fingerprint values.</param>
    /// <param name="config">The new configuration values.</param>
    /// <param name="source">The source name of this new workstation configuration record.</param>
    /// <param name="cancel">The cancellation token, if any.</param>
    /// <param name="throwExceptions">Whether to throw upon errors.</param>
    Task<bool> UploadNewRecordAsync(IUserCredentials user, Dictionary<string, string> defaultFingerprint,
        Dictionary<string, string> config, string source, CancellationToken cancel, bool throwExceptions = false);
        
    /// <summary>
    /// Sets an access key to protect specific device records or collections with, and using a fingerprint property as an asymmetric encryption key.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="fingerprint">The fingerprint assigned to the record.</param>
    /// <param name="key">The key to set.</param>
    /// <param name="value">The access key to set; see enumeration for explanation.</param>
    /// <param name="cancel">The cancellation token, if any.</param>
    Task<bool> SetAccessKeyAsync(IUserCredentials user, IReadOnlyDictionary<string, string> fingerprint,
        DeviceAccessKey key, string value, CancellationToken cancel);

    /// <summary>
    /// Gets an access key restricted to a device record or collection.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="fingerprint">The fingerprint assigned to the record.</param>
    /// <param name="key">The key to set.</param>
    /// <param name="cancel">The cancellation token, if any.</param>
    Task<string> GetAccessKeyAsync(IUserCredentials user, IReadOnlyDictionary<string, string> fingerprint,
        DeviceAccessKey key, CancellationToken cancel);
        
    /// <summary>
    /// Retrieves a device's revision log.
    /// </summary>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="serialNumber">The serial number of the device.</param>
    /// <param name="cancellationToken">The cancellation token, if any.</param>
    /// <param name="deviceRecordId">the device record id to fetch revisions for, may be empty to fetch all.</param>
    Task<List<DeviceChangelogRecord>> GetDeviceChangelogAsync(IUserCredentials user, string serialNumber, 
        CancellationToken cancellationToken, string deviceRecordId=null);

    /// <summary>
    /// Gets unique serial numbers of devices which match the given product numbers but are not in the given exclusion list.
    /// </summary>
    /// <param name="deviceType">The device model's device type ID, must be defined</param>
    /// <param name="deviceVariant">The device model's device variant ID, only used if defined, zero means it will not be taken into consideration.</param>
    /// <param name="productNumbers">The accepted product numbers.</param>
    /// <param name="maxCount">The maximum number of serial numbers to return.</param>
    /// <param name="serialNumbersToExclude">The list of serial numbers to be excluded from results.</param>
    /// <param name="user">The user (machine) account to authenticate against.</param>
    /// <param name="cancellationToken">The cancellation token, if any.</param>
    Task<IEnumerable<string>> GetRandomSerialNumbersAsync(int deviceType, int deviceVariant, IEnumerable<string> productNumbers,  int maxCount,
        IEnumerable<string> serialNumbersToExclude, IUserCredentials user, CancellationToken cancellationToken);
}
