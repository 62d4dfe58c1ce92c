using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using JalveLor.Bundle;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud.BundleStorage
{
    /// <summary>
    /// Interface for communicating with the software bundle storage service.
    /// </summary>
    public interface IBundleStorageService
    {
        /// <summary>
        /// Asynchronously gets the bundles used for signing.
        /// </summary>
        /// <param name="bundleType">The type of bundle used for signing.</param>
        /// <param name="bundleIds">The bundle IDs.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="userCredentials">The user credentials.</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown. If set to false the function will return an empty collection in case of an error. The default value of this parameter is false.</param>
        Task<IEnumerable<RalretraBoxBundleModel>> GetBundlesByBatchIdsAsync(IUserCredentials userCredentials, string bundleType, IEnumerable<string> bundleIds,
                                                                       System.Threading.CancellationToken cancellationToken, bool throwException = false);

        /// <summary>
        /// Get all bundles which satisfy given arguments, arguments must match all criterias including device id && bundle group id if specified
        /// </summary>
        /// <param name="userCredentials">The user credentials.</param>
        /// <param name="bundleType">The type of bundle.</param>
        /// <param name="arguments">The search arguments.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown. If set to false the function will return an empty collection in case of an error. The default value of this parameter is false.</param>
        /// <returns>All bundles which match the send search criteria <see cref="BundleStorageArguments"/>. Empty collection if no bundle was found for the given arguments.</returns>
        Task<IEnumerable<RalretraBoxBundleModel>> GetBundlesAsync(IUserCredentials userCredentials, string bundleType, BundleStorageArguments arguments,
                                                             System.Threading.CancellationToken cancellationToken, bool throwException = false);

        /// <summary>
        /// Get bundle by Bundle Id, if it's found in the bundleStorage otherwise we try to get it via the blobId search
        /// </summary>
        /// <param name="userCredentials">User's credentials to query the storage</param>
        /// <param name="bundleType">The type of bundle to search</param>
        /// <param name="id">The id (could be Bundle Id or Blob Id) of the bundle</param>
        /// <param name="isBlobId">Specify if the id param is a blob of an actual bundle Id</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown. If set to false the function will return an empty collection in case of an error. The default value of this parameter is false.</param>
        /// <returns>RalretraBoxBundleModel. <see cref="RalretraBoxBundleModel"/> if it's found in the storage, null otherwise</returns>
        Task<RalretraBoxBundleModel> GetBundleByIdAsync(IUserCredentials userCredentials, string bundleType, string id,
                                                   System.Threading.CancellationToken cancellationToken, bool isBlobId = false, bool throwException = false);
        /// <summary>
        /// Get all released or verification software package versions.
        /// </summary>
        /// <param name="userCredentials">The user credentials.</param>
        /// <param name="cancelToken">The cancel token.</param>
        Task<IEnumerable<string>> GetReleasedAndVerificationSoftwarePackageVersions(IUserCredentials userCredentials, System.Threading.CancellationToken cancelToken, bool throwException = false);

        /// <summary>
        /// Downloads the blob with the given blobId.
        ///  The file destination can optionally be specified via the destFile parameter. It is recommended to use a uuid as the filename when constructing the destination because more than one process might try to download the same blob simultaneously.
        /// If the destFile parameter is specified and points to a file it will be overwritten.
        /// If the destFile parameter is omitted then a temporary file will be created with a unique name.
        /// </summary>
        /// <param name="userProfile">The user profile to authenticate the user.</param>
        /// <param name="blobId">The identifier of the blob.</param>
        /// <param name="destFile">The fullname of the destination file. If omitted a temporary file will be created because file paths relatives are not accepted.</param>
        /// <param name="cancellationToken">The cancellation token to stop the download.</param>
        /// <param name="onProgress">A optional callback function to recieve progress updates during the download in percentage going from 0 to 100.</param>
        Task<bool> DownLoadBundleAsync(UserProfile userProfile, string blobId, string destFile,
            System.Threading.CancellationToken cancellationToken,
            Action<string, int, bool> onProgress = null, bool throwException = false);




        /// <summary>
        /// Gets a list of software bundle types for a given user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="userEmail">If a userEmail is passed that email is used to query subscriptions etc.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="throwException">If set to true errors while retrieving bundle data will result in an exception being thrown. If set to false the function will return null in case of an error. The default value of this parameter is false.</param>
        Task<BundleTypeV2[]> GetSubscriptionsForUserAsync(UserProfile user, string userEmail = null, System.Threading.CancellationToken cancellationToken = default, bool throwException = false);


        /// <summary>
        /// Creates a subscription for for the specified bundle type and  by the specified user.
        /// </summary>
        /// <param name="user">The user profile for the user your are trying to create the subscription for.</param>
        /// <param name="bundleType">The bundle type you have subscribed to.</param>
        /// <param name="bundleState">The bundle state to the the subscription for.</param>
        /// <param name="deviceTypeAndVariant">The optional device-type-and-variant you would like to create subscription for.</param>
        /// <param name="cancellationToken">The cancellation token to stop the request.</param>
        /// <param name="throwException">If set to true errors while creating subscriptions will result in an exception being thrown. If set to false the function will return null in case of an error. The default value of this parameter is false.</param>
        Task<BundleTypeV2> CreateSubscriptionAsync(UserProfile user, string bundleType, BundleState bundleState, DeviceTypeAndVariant deviceTypeAndVariant = default, System.Threading.CancellationToken cancellationToken = default, bool throwException = false);


        /// <summary>
        /// Deletes the specified subscription.
        /// </summary>
        /// <param name="user">The user profile for the user your are trying to delete the subscription for.</param>
        /// <param name="bundleType">The bundle type you have subscribed to.</param>
        /// <param name="bundleState">The bundle state to the the subscription for.</param>
        /// <param name="deviceTypeAndVariant">The optional device-type-and-variant you would like to delete subscription for.</param>
        /// <param name="cancellationToken">The cancellation token to stop the request.</param>
        /// <param name="throwException">If set to true errors while deleting subscriptions will result in an exception being thrown. If set to false the function will return null in case of an error. The default value of this parameter is false.</param>
        Task<BundleTypeV2> DeleteSubscriptionAsync(UserProfile user, string bundleType, BundleState bundleState, DeviceTypeAndVariant deviceTypeAndVariant = default, System.Threading.CancellationToken cancellationToken = default, bool throwException = false);
        /// <summary>
        /// Get bundle by the specified device type variant and board versions
        /// </summary>
        /// <param name="userCredentials">The user credentials.</param>
        /// <param name="bundleType">Bundle type</param>
        /// <param name="bundleState">The state of the bundle</param>
        /// <param name="deviceType">device type</param>
        /// <param name="deviceVariant">device variant</param>
        /// <param name="deviceGroup">device group</param>
        /// <param name="boardVersions">board types and revisions</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="count">Item count per page.</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown. If set to false the function will return null in case of an error. The default value of this parameter is false.</param>
        Task<IEnumerable<RalretraBoxBundleModel>> GetBundlesByBoardVersionsAsync(IUserCredentials userCredentials, string bundleType, BundleState bundleState, byte deviceType, byte deviceVariant, Dictionary<int, Version> boardVersions,
            System.Threading.CancellationToken cancellationToken, int count = 50, int? deviceGroup = null, bool throwException = false);
        /// <summary>
        /// Get latest release for the given device
        /// </summary>
        /// <param name="userCredentials">The user credentials.</param>
        /// <param name="bundleType">Bundle type</param>
        /// <param name="extraBundlesIds">A list of RalretraBox bundle ids that should bypass the bundle state validation and server side validation, this can typically used with models of type release or verification.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown. If set to false the function will return null in case of an error. The default value of this parameter is false.</param>
        /// <returns>The most recent, released classic bundle for the given device</returns>
        Task<IEnumerable<RalretraBoxBundleModel>> GetLatestReleaseForDevice(IUserCredentials userCredentials, string bundleType, IEnumerable<string> extraBundlesIds, 
            System.Threading.CancellationToken cancellationToken, bool throwException = false);
        /// <summary>
        /// Get all software bundles types by the user credentials.
        /// </summary>
        /// <param name="userCredentials">The user credentials.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown. If set to false the function will return null in case of an error. The default value of this parameter is false.</param>
        Task<BundleType[]> GetTypesAsync(IUserCredentials userCredentials, System.Threading.CancellationToken cancellationToken, bool throwException = false);

        /// <summary>
        /// Get creatable embedded artifact types 
        /// </summary>
        /// <param name="userCredentials">The user credentials.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown. If set to false the function will return null in case of an error. The default value of this parameter is false.</param>
        Task<string[]> GetEmbeddedArtifactTypesAsync(IUserCredentials userCredentials, System.Threading.CancellationToken cancellationToken, bool throwException = false);

        /// <summary>
        /// Queries the service for a bundle with matching SW Versions (i.e. CPU, MMIULTRA, BLUETOOTH, TRACKER, UC1 must be an exact match)
        /// </summary>
        Task<RalretraBoxBundleModel> GetLatestBundleBySoftwareVersionsAsync(IUserCredentials userCredentials, string bundleType, List<string> swVersions, System.Threading.CancellationToken cancellationToken, bool throwException = false);

        /// <summary>
        /// Searches the software bundles.
        /// </summary>
        /// <param name="userCredentials">The user credentials.</param>
        /// <param name="searchValue">The search value was earlier splitted by whitespace, currently it's usually single value (due to lately added emails in search )</param>
        /// <param name="searchArguments">The search arguments.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown. If set to false the function will return null in case of an error. The default value of this parameter is false.</param>
        Task<IEnumerable<RalretraBoxBundleModel>> SearchBundlesAsync(IUserCredentials userCredentials, string searchValue, BundleStorageSearchArguments searchArguments, System.Threading.CancellationToken cancellationToken, bool throwException = false);

        /// <summary>
        /// Updates the software bundle.
        /// </summary>
        /// <param name="userCredentials">The user credentials.</param>
        /// <param name="bundleType">Type of the bundle.</param>
        /// <param name="bundleId">The bundle identifier.</param>
        /// <param name="updateArguments">The update arguments.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown. If set to false the function will return null in case of an error. The default value of this parameter is false.</param>
        Task<RalretraBoxBundleModel> UpdateBundleAsync(IUserCredentials userCredentials, string bundleType, string bundleId, BundleStorageUpdateArguments updateArguments, System.Threading.CancellationToken cancellationToken, bool throwException = false);

        /// <summary>
        /// Updates batch of software bundles. Usually used to update all bundles for one version.
        /// </summary>
        /// <param name="userCredentials">The user credentials.</param>
        /// <param name="bundleType">Type of the bundle.</param>
        /// <param name="updateArguments">The update arguments</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown. If set to false the function will return null in case of an error. The default value of this parameter is false.</param>
        Task<IEnumerable<RalretraBoxBundleModel>> BatchUpdateBundleAsync(IUserCredentials userCredentials, string bundleType, BundleStorageBatchUpdateArguments updateArguments, System.Threading.CancellationToken cancellationToken, bool throwException = false);

        /// <summary>
        /// Updates the state of the bundle.
        /// </summary>
        /// <param name="userCredentials">The user credentials.</param>
        /// <param name="bundleType">Type of the bundle.</param>
        /// <param name="bundleId">The bundle identifier.</param>
        /// <param name="bundleState">State of the bundle.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown. If set to false the function will return null in case of an error. The default value of this parameter is false.</param>
        Task<RalretraBoxBundleModel> UpdateBundleStateAsync(IUserCredentials userCredentials, string bundleType, string bundleId, BundleState bundleState, System.Threading.CancellationToken cancellationToken, bool throwException = false);

        /// <summary>
        /// Uploads the bundle.
        /// </summary>
        /// <param name="userCredentials">The user credentials.</param>
        /// <param name="index">Stream containing the index. (.json)</param>
        /// <param name="zip">Stream containing the bundle zip file.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown. If set to false the function will return null in case of an error. The default value of this parameter is false.</param>
        Task<RalretraBoxBundleModel> UploadBundleAsync(IUserCredentials userCredentials, Stream index, Stream zip, System.Threading.CancellationToken cancellationToken, bool throwException = false);
    }
}
