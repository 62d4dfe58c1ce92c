using System.Collections.Generic;
using System.Threading.Tasks;
using JalveLor.Bundle;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.Cloud.RollOutManagement;
using JalveLor.Robotics.RollOutManagement;

namespace JalveLor.Robotics.Cloud.BundleSelector
{
    /// <summary>
    /// This service provides methods for querying the Bundle Selector.
    /// </summary>
    public interface IBundleSelectorService
    {
        /// <summary>
        /// Get the most matching (production bundle reference by default) firmware bundle (Classic or LONA) for a device from Bundle Selector.
        /// It uses the device serial number to find the applicable reference bundle from rollout config.
        /// </summary>
        /// <param name="serialNumber">device serial number</param>
        /// <param name="bundleType">Bundle type (optional, by default production bundle type)</param>
        /// <param name="minBundleState">Min required bundle state of selected bundle from Bundle Selector (optional, by default Released)</param>
        /// <param name="minWhiteListState">Min requirement bundle state on white list from Bundle Selector (optional, by default whitelistBundleState specified in rollout config)</param>
        /// <param name="rolloutEnvironment">Bundle store environment query data from: Development or Production (by default Production)</param>
        /// <param name="userCredentials">Request user's credentials (token, api keys etc.)</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <param name="noCache">If true, then it  will by pass cache. Default to false</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown.
        /// If set to false the function will return a failed result in case of an error. The default value of this parameter is false.</param>
        Task<BundleMatch> GetMatchingFirmwareBundleForDeviceAsync(uint serialNumber,
                                                                  string bundleType,
                                                                  BundleState minBundleState,
                                                                  BundleState minWhiteListState,
                                                                  EnvironmentType rolloutEnvironment,
                                                                  IUserCredentials userCredentials,
                                                                  System.Threading.CancellationToken cancellationToken,
                                                                  bool noCache = false,
                                                                  bool throwException = false);
        /// <summary>
        /// Get the most matching (production bundle reference by default) Lona firmware bundle for a device from Bundle Selector.
        /// It uses the device serial number to find the applicable reference bundle from rollout config.
        /// </summary>
        /// <param name="serialNumber">device serial number</param>
        /// <param name="branch">Branch of LONA build, e.g. main, or feature/LA-137473</param>
        /// <param name="minBundleState">Min required bundle state of selected bundle from Bundle Selector (optional, by default Released)</param>
        /// <param name="minWhiteListState">Min requirement bundle state on white list from Bundle Selector (optional, by default whitelistBundleState specified in rollout config)</param>
        /// <param name="rolloutEnvironment">Bundle store environment query data from: Development or Production (by default Production)</param>
        /// <param name="userCredentials">Request user's credentials (token, api keys etc.)</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <param name="noCache">If true, then it  will by pass cache. Default to false</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown.
        /// If set to false the function will return a failed result in case of an error. The default value of this parameter is false.</param>
        Task<BundleMatch> GetMatchingLonaBundleForDeviceAsync(uint serialNumber,
                                                              string branch, 
                                                              BundleState minBundleState,
                                                              BundleState minWhiteListState,
                                                              EnvironmentType rolloutEnvironment,
                                                              IUserCredentials userCredentials,
                                                              System.Threading.CancellationToken cancellationToken,
                                                              bool noCache = false,
                                                              bool throwException = false);

        /// <summary>
        /// Get the most matching (production bundle reference by default) external software bundle for a device from Bundle Selector.
        /// It uses the device serial number to find the applicable reference bundle from rollout config.
        /// </summary>
        /// <param name="serialNumber">device serial number</param>
        /// <param name="bundleType">Bundle type (optional, by default production bundle type)</param>
        /// <param name="branch">Branch of LONA build, e.g. main, or feature/LA-137473</param>
        /// <param name="minBundleState">Min required bundle state of selected bundle from Bundle Selector (optional, by default Released)</param>
        /// <param name="minWhiteListState">Min requirement bundle state on white list from Bundle Selector (optional, by default whitelistBundleState specified in rollout config)</param>
        /// <param name="rolloutEnvironment">Bundle store environment query data from: Development or Production (by default Production)</param>
        /// <param name="userCredentials">Request user's credentials (token, api keys etc.)</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <param name="noCache">If true, then it  will by pass cache. Default to false</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown.
        /// If set to false the function will return a failed result in case of an error. The default value of this parameter is false.</param>
        Task<BundleMatch> GetMatchingExternalSoftwareBundleForDeviceAsync(uint serialNumber,
                                                                            string branch,
                                                                            string bundleType,
                                                                            BundleState minBundleState,
                                                                            BundleState minWhiteListState,
                                                                            EnvironmentType rolloutEnvironment,
                                                                            IUserCredentials userCredentials,
                                                                            System.Threading.CancellationToken cancellationToken,
                                                                            bool noCache = false,
                                                                            bool throwException = false);
        /// <summary>
        /// Get the most matching (production bundle reference by default) classic firmware bundles for a device from Bundle Selector
        /// </summary>
        /// <param name="serialNumber">device serial number</param>
        /// <param name="minBundleState">Min required bundle state of selected bundle from Bundle Selector (optional, by default Released)</param>
        /// <param name="minWhiteListState">Min requirement bundle state on white list from Bundle Selector (optional, by default whitelistBundleState specified in rollout config)</param>
        /// <param name="rolloutEnvironment">Bundle store environment query data from: Development or Production (by default Production)</param>
        /// <param name="userCredentials">Request user's credentials (token, api keys etc.)</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <param name="noCache">If true, then it  will by pass cache. Default to false</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown.
        /// If set to false the function will return a failed result in case of an error. The default value of this parameter is false.</param>
        Task<IReadOnlyCollection<BundleMatch>> GetMatchingClassicFirmwareBundlesForDeviceAsync(uint serialNumber,
                                                                                               BundleState minBundleState,
                                                                                               BundleState minWhiteListState,
                                                                                               EnvironmentType rolloutEnvironment,
                                                                                               IUserCredentials userCredentials,
                                                                                               System.Threading.CancellationToken cancellationToken,
                                                                                               bool noCache = false,
                                                                                               bool throwException = false);

        /// <summary>
        /// This function is obsolete and will be remove soon.
        /// Use <see cref="GetMatchingFirmwareBundleForDeviceAsync"/> in stead.
        /// </summary>
        /// <remarks>
        /// In addition to <see cref="GetMatchingFirmwareBundleForDeviceAsync"/>, this function gives an ability to provide customised device types infos.
        /// </remarks>
        /// <param name="bundleType">Bundle type (optional, by default production bundle type)</param>
        /// <param name="rolloutEnvironment">Bundle store environment query data from: Development or Production (by default Production)</param>
        /// <param name="userCredentials">Request user's credentials (token, api keys etc.)</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <param name="noCache">If true, then it  will by pass cache. Default to false</param>
        /// <param name="serialNumber">device serial number</param>
        /// <param name="deviceType">device type id</param>
        /// <param name="deviceVariant">device variant id</param>
        /// <param name="deviceGroup">device group id</param>
        /// <param name="boardTypes">BoardTypes enumerable, item is a string in the format of: "board_type.x.y"</param>
        /// <param name="minBundleState">Min required bundle state of selected bundle from Bundle Selector (optional, by default Released)</param>
        /// <param name="minWhiteListState">Min requirement bundle state on white list from Bundle Selector (optional, by default whitelistBundleState specified in rollout config)</param>
        /// <param name="productNumber">Product number from model server (.ralretra). Should only be used in the uninstaller use case.</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown.
        /// If set to false the function will return a failed result in case of an error. The default value of this parameter is false.</param>
        Task<BundleMatch> GetMatchingFirmwareBundleAsync(uint serialNumber,
                                                         byte deviceType,
                                                         byte deviceVariant,
                                                         byte? deviceGroup,
                                                         IReadOnlyCollection<string> boardTypes,
                                                         string bundleType,
                                                         BundleState minBundleState,
                                                         BundleState minWhiteListState,
                                                         EnvironmentType rolloutEnvironment,
                                                         IUserCredentials userCredentials,
                                                         System.Threading.CancellationToken cancellationToken,
                                                         string productNumber = null,
                                                         bool noCache = false,
                                                         bool throwException = false);
        /// <summary>
        /// This function is obsolete and will be remove soon.
        /// Use <see cref="GetMatchingClassicFirmwareBundlesForDeviceAsync"/> in stead.
        /// </summary>
        /// <remarks>
        /// In addition to <see cref="GetMatchingClassicFirmwareBundlesForDeviceAsync"/>, this function gives an ability to provide customised device types infos.
        /// </remarks>
        /// <param name="serialNumber">device serial number</param>
        /// <param name="deviceType">device type id</param>
        /// <param name="deviceVariant">device variant id</param>
        /// <param name="deviceGroup">device group id</param>
        /// <param name="boardTypes">BoardTypes enumerable, item is a string in the format of: "board_type.x.y"</param>
        /// <param name="minBundleState">Min required bundle state of selected bundle from Bundle Selector (optional, by default Released)</param>
        /// <param name="minWhiteListState">Min requirement bundle state on white list from Bundle Selector (optional, by default whitelistBundleState specified in rollout config)</param>
        /// <param name="rolloutEnvironment">Bundle store environment query data from: Development or Production (by default Production)</param>
        /// <param name="userCredentials">Request user's credentials (token, api keys etc.)</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <param name="productNumber">Product number from model server (.ralretra). Should only be used in the uninstaller use case.</param>
        /// <param name="noCache">If true, then it  will by pass cache. Default to false</param>
        /// <param name="throwException">If set to true errors while retrieving software bundle data will result in an exception being thrown.
        /// If set to false the function will return a failed result in case of an error. The default value of this parameter is false.</param>
        Task<IReadOnlyCollection<BundleMatch>> GetMatchingClassicFirmwareBundles(uint serialNumber,
                                                                                 byte deviceType,
                                                                                 byte deviceVariant,
                                                                                 byte? deviceGroup,
                                                                                 IReadOnlyCollection<string> boardTypes,
                                                                                 BundleState minBundleState,
                                                                                 BundleState minWhiteListState,
                                                                                 EnvironmentType rolloutEnvironment,
                                                                                 IUserCredentials userCredentials,
                                                                                 System.Threading.CancellationToken cancellationToken,
                                                                                 string productNumber = null,
                                                                                 bool noCache = false,
                                                                                 bool throwException = false);   
    }
}
