/*
 * Selects firmware bundles for a device from a list of candidates. The list path first filters
 * candidates by device type, variant and group and by board types, or by a "classic" filename
 * marker when no boards are known. If the roll-out management whitelist matches any of the
 * remaining bundles, it narrows to those, and then the newest bundle per language group in the
 * best allowed state is kept. The branch path returns a single bundle: the newest whitelist match,
 * else the newest on the requested branch, else the newest default release when AllowDefaultNew is
 * set. The whitelist lives in a static helper, and each match it reports is re-raised through
 * OnWhitelistMatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using JalveLor.Bundle;
using JalveLor.Robotics.Models;
using JalveLor.Robotics.RollOutManagement.Models;

namespace JalveLor.Robotics.RollOutManagement
{
    [Obsolete("Use BundleSelector instead")]
    public class FirmwareSelector
    {
        private readonly Logger _logger;
        /// <summary>
        /// Gates the per-bundle "Bundle match" logs and the board comparison debug line; warnings
        /// and selection logs are written regardless.
        /// </summary>
        private readonly bool _enableDebugLogging;

        [Obsolete("Use BundleSelector instead")]
        public FirmwareSelector(Logger logger = null, bool enableDebugLogging = true)
        {
            // Without an injected logger, the class logger is used, so _logger is never null
            // afterwards.
            _logger = logger ?? LogManager.GetCurrentClassLogger();
            _enableDebugLogging = enableDebugLogging;
        }

        /// <summary>
        /// Raised from the callback passed to the whitelist helper, once per match it reports,
        /// while whitelist filtering runs for this instance.
        /// </summary>
        public event EventHandler<WhiteListMatch> OnWhitelistMatch;

        [Obsolete("Use BundleSelector instead")]
        public static bool HasUnsupportedBoardTypes(List<MowerBoard> boardIds)
        {
            // Only a board type equal to Version(0, 0) counts as unsupported; CompareTo also
            // compares build and revision, so 0.0.0 is not equal to 0.0.
            return boardIds.Select(i => i.BoardType).ToList().Any(i => i.CompareTo(new Version(0, 0)) == 0);
        }

        [Obsolete("Use BundleSelector instead")]
        public List<RalretraBoxBundleModel> FilterBundlesWithRollOutManagementWhitelist(List<MowerBoard> boardIds,
            uint deviceType,
            uint deviceVariant,
            IList<RalretraBoxBundleModel> possibleBundles,
            uint serialNumber,
            string productNumber,
            bool isClassicModel = false,
            bool allowNewViaWhitelist = false,
            bool allowBetaViaWhitelist = false,
            byte? deviceGroup = null,
            bool allowDefaultBeta = false)
        {
            var matchingBundles =
                GetBundlesForMower(boardIds, deviceType, deviceVariant, deviceGroup, possibleBundles, isClassicModel);

            // An empty result means either no whitelist match or no whitelist loaded; both fall
            // back to the unfiltered candidates.
            var filteredBundles = FilterBundlesWithWhitelist(matchingBundles, serialNumber, productNumber);
            var matchedWhitelist = false;
            if (filteredBundles.Any())
            {
                // Only a non-empty whitelist result sets matchedWhitelist, and that flag is what
                // lets New or whitelist-allowed Beta bundles through GroupAndSelectLatestBundle.
                matchingBundles = filteredBundles;
                matchedWhitelist = true;
            }

            return GroupAndSelectLatestBundle(matchingBundles, allowNewViaWhitelist, allowBetaViaWhitelist,
                matchedWhitelist, allowDefaultBeta);
        }

        [Obsolete("Use BundleSelector instead")]
        public RalretraBoxBundleModel FilterLonaBundlesWithRollOutManagementWhitelist(uint deviceType,
            IList<RalretraBoxBundleModel> possibleBundles,
            uint serialNumber,
            string productNumber,
            StateFilterOptions filterOptions)
        {
            // Passing deviceType restricts candidates to that device type, whereas the
            // post-processing entry passes null and skips the type check.
            return FilterBranchBundlesWithRollOutManagementWhitelist(possibleBundles, serialNumber, deviceType,
                productNumber, filterOptions);
        }

        [Obsolete("Use BundleSelector instead")]
        public RalretraBoxBundleModel FilterPostProcessingBundlesWithRollOutManagementWhitelist(
            IList<RalretraBoxBundleModel> possibleBundles,
            uint serialNumber,
            string productNumber,
            StateFilterOptions filterOptions)
        {
            return FilterBranchBundlesWithRollOutManagementWhitelist(possibleBundles, serialNumber, null,
                productNumber, filterOptions);
        }

        /// <summary>
        /// Returns bundles that support all board types on the mower (N-by-N matrix support).
        /// Any bundle can be selected. The software is responsible for sending the correct firmware bundle over.
        /// </summary>
        /// <param name="boardIds"></param>
        /// <param name="deviceType"></param>
        /// <param name="possibleBundles"></param>
        [Obsolete("Use BundleSelector instead")]
        public List<RalretraBoxBundleModel> FilterBundles(List<MowerBoard> boardIds, uint deviceType, uint deviceVariant,
            IList<RalretraBoxBundleModel> possibleBundles,
            bool isClassicModel = false, byte? deviceGroup = null)
        {
            var matchingBundles =
                GetBundlesForMower(boardIds, deviceType, deviceVariant, deviceGroup, possibleBundles, isClassicModel);
            // All flags keep their defaults here, so New and Beta are always removed and only
            // Released or Verification bundles can be returned.
            return GroupAndSelectLatestBundle(matchingBundles);
        }

        private RalretraBoxBundleModel FilterBranchBundlesWithRollOutManagementWhitelist(IList<RalretraBoxBundleModel> possibleBundles,
            uint serialNumber,
            uint? deviceType,
            string productNumber,
            StateFilterOptions filterOptions)
        {
            // The whitelist flags widen the candidate set before the whitelist is consulted, so
            // New or Beta candidates can still reach the branch search and the fallback for
            // devices the whitelist does not match.
            var matchingLonaBundles = GetMatchingLonaBundles(deviceType, possibleBundles,
                filterOptions.StateNewAllowedViaWhitelist,
                filterOptions.StateBetaAllowedViaWhitelist);
            var matchedBundles = FilterBundlesWithWhitelist(matchingLonaBundles, serialNumber, productNumber);

            if (matchedBundles.Any())
            {
                // A whitelist match wins outright: the newest matched bundle by creation date is
                // returned, whatever its branch.
                return matchedBundles.OrderByDescending(b => b.Metadata.CreationDate).FirstOrDefault();
            }

            if (!string.IsNullOrEmpty(filterOptions.Branch))
            {
                IEnumerable<RalretraBoxBundleModel> buildsToSearchForBranch = matchingLonaBundles;
                if (!filterOptions.AllowDefaultNew)
                {
                    buildsToSearchForBranch = buildsToSearchForBranch.Where(b => b.State != BundleState.New);
                }

                if (!filterOptions.AllowDefaultBeta)
                {
                    buildsToSearchForBranch = buildsToSearchForBranch.Where(b => b.State != BundleState.Beta);
                }

                // Example: on the requested branch, Released from day 5 and Beta from day 7, with
                // AllowDefaultBeta false; the Beta is removed first, so day 5 is returned.
                var latestBuild = buildsToSearchForBranch.OrderByDescending(b => b.Metadata.CreationDate)
                    .FirstOrDefault(b => b.Metadata.Branch == filterOptions.Branch);

                if (latestBuild != null)
                    return latestBuild;
            }

            //If not found, fallback to default release
            if (filterOptions.AllowDefaultNew)
            {
                // Beta is never returned by this fallback, and New appears only if it survived
                // GetMatchingLonaBundles. When AllowDefaultNew is false, null is returned even if
                // Released bundles exist.
                return matchingLonaBundles.Where(b =>
                        b.State == BundleState.New || b.State == BundleState.Released ||
                        b.State == BundleState.Verification)
                    .OrderByDescending(b => b.Metadata.CreationDate).FirstOrDefault();
            }

            return null;
        }

        private List<MowerBoard> CheckMowerBoards(List<MowerBoard> mowerBoards)
        {
            if (HasUnsupportedBoardTypes(mowerBoards))
            {
                // Only a warning: the boards are returned unchanged, so a 0.0 board still takes
                // part in board matching.
                _logger.Warn("Connected mower has unsupported board types (0.0)");
            }

            return mowerBoards;
        }


        private List<RalretraBoxBundleModel> FilterMatchingClassicBundles(bool hasBoardInformation, bool isClassicModel,
            List<RalretraBoxBundleModel> matchingBundles)
        {
            // Without board information, GetMatchingBundles accepts every bundle of the device, so
            // the case-insensitive "classic" filename marker is what separates the two model
            // lines. With board information, isClassicModel is ignored.
            if (!hasBoardInformation)
            {
                if (!isClassicModel)
                {
                    return matchingBundles.Where(i => !i.Metadata.OriginalFilename.ToLower().Contains("classic"))
                        .ToList();
                }

                return matchingBundles.Where(i => i.Metadata.OriginalFilename.ToLower().Contains("classic")).ToList();
            }

            return matchingBundles;
        }

        private List<RalretraBoxBundleModel> FilterBundlesWithWhitelist(List<RalretraBoxBundleModel> matchingBundles,
            uint serialNumber, string productNumber)
        {
            if (RollOutManagementWhitelistHelper.RollOutManagementWhitelist == null)
            {
                _logger.Warn("Roll out management white list is not loaded.");
                // An empty list makes callers treat the device as not whitelisted rather than
                // fail.
                return new List<RalretraBoxBundleModel>();
            }

            var results = RollOutManagementWhitelistHelper.RollOutManagementWhitelist
                .FilterBundlesWithWhitelist(matchingBundles, serialNumber, productNumber,
                    args => OnWhitelistMatch?.Invoke(this, args), _logger);

            // A single group type is chosen across all results. Only results with exactly that
            // type contribute bundles, and results of any other type are dropped.
            var matchType = results
                .Select((fr) => fr.WhiteListMatch?.GroupType)
                .GetMostSignificantGroupType();

            var resultingBundles = new List<RalretraBoxBundleModel>();
            foreach (var fr in results.Where(fr => fr.WhiteListMatch?.GroupType == matchType))
            {
                _logger.Info("Matching bundles with roll out management whitelist: " +
                             string.Join(", ", fr.Bundles.Select(x => x.Metadata.OriginalFilename)));
                // Bundles are appended as they are, so a bundle present in two kept results
                // appears twice.
                resultingBundles.AddRange(fr.Bundles);
            }

            return resultingBundles;
        }

        private List<RalretraBoxBundleModel> GetBundlesForMower(List<MowerBoard> mowerBoards, uint deviceType,
            uint deviceVariant,
            byte? deviceGroup,
            IEnumerable<RalretraBoxBundleModel> possibleBundles, bool isClassicModel)
        {
            var checkedMowerBoards = CheckMowerBoards(mowerBoards);
            var matchingBundles =
                GetMatchingBundles(deviceType, deviceVariant, deviceGroup, checkedMowerBoards, possibleBundles);

            // The presence of any board is what counts as board information for the classic
            // filter.
            return FilterMatchingClassicBundles(checkedMowerBoards.Any(), isClassicModel, matchingBundles);
        }


        /// <summary>
        /// The filters run in this order: state filtering, then the newest bundle per language
        /// group, then one state tier in the order Released, Verification, New, Beta. Because
        /// grouping comes first, with language A newest Released and language B newest Verification
        /// (plus an older Released), only A's Released bundle is returned.
        /// </summary>
        private List<RalretraBoxBundleModel> GroupAndSelectLatestBundle(
            List<RalretraBoxBundleModel> matchingBundles,
            bool allowNewViaWhitelist = false,
            bool allowBetaViaWhitelist = false,
            bool matchedWhitelist = false,
            bool allowDefaultBeta = false)
        {
            // New survives only when it is allowed via the whitelist and the whitelist actually
            // matched.
            if ((!allowNewViaWhitelist || !matchedWhitelist))
            {
                matchingBundles = matchingBundles.Where(b => b.State != BundleState.New).ToList();
            }

            // Beta survives if it is whitelisted with allowBetaViaWhitelist, or for anyone when
            // allowDefaultBeta is set.
            if ((!allowBetaViaWhitelist || !matchedWhitelist) && !allowDefaultBeta)
            {
                matchingBundles = matchingBundles.Where(b => b.State != BundleState.Beta).ToList();
            }

            // Bundles with no language group share the null name key and form one group. First
            // cannot throw because every group has at least one element.
            var bundlesByLanguage = matchingBundles
                .GroupBy(i => new { Name = i.Metadata.LanguageGroup?.Name })
                .Select(i => i.OrderByDescending(j => j.Metadata.CreationDate)
                    .First())
                .ToList();


            if (bundlesByLanguage.Count(i => i.State == BundleState.Released) > 0)
            {
                var list = bundlesByLanguage.Where(i => i.State == BundleState.Released).ToList();
                LogSelectedBundles(list, "Release");
                return list;
            }

            if (bundlesByLanguage.Count(i => i.State == BundleState.Verification) > 0)
            {
                var list = bundlesByLanguage.Where(i => i.State == BundleState.Verification).ToList();
                LogSelectedBundles(list, "Verification");
                return list;
            }

            if ((allowNewViaWhitelist && matchedWhitelist) && bundlesByLanguage.Count(i => i.State == BundleState.New) > 0)
            {
                var list = bundlesByLanguage
                    .Where(i => i.State == BundleState.New)
                    .ToList();

                LogSelectedBundles(list, "New");
                return list;
            }

            if ((allowBetaViaWhitelist && matchedWhitelist || allowDefaultBeta) &&
                bundlesByLanguage.Count(i => i.State == BundleState.Beta) > 0)
            {
                var list = bundlesByLanguage
                    .Where(i => i.State == BundleState.Beta)
                    .ToList();

                LogSelectedBundles(list, "Beta");
                return list;
            }

            // An empty list means no bundle remains in any allowed state.
            return new List<RalretraBoxBundleModel>();
        }


        /// <summary>
        /// Returns all bundles of the given device type whose state is allowed
        /// </summary>
        /// <param name="possibleBundles"></param>
        /// <param name="allowNewViaWhitelist"></param>
        /// <param name="allowBetaViaWhitelist"></param>
        private List<RalretraBoxBundleModel> GetMatchingLonaBundles(uint? deviceType,
            IEnumerable<RalretraBoxBundleModel> possibleBundles, bool allowNewViaWhitelist,
            bool allowBetaViaWhitelist)
        {
            var matchingBundles = new List<RalretraBoxBundleModel>();
            foreach (var bundle in possibleBundles)
            {
                // A null deviceType disables the type check entirely.
                if (deviceType != null && bundle.Metadata.DeviceType != deviceType)
                    continue;

                // Verification and Released are always admitted; New and Beta are admitted only by
                // their flags.
                if (bundle.State == BundleState.Verification ||
                    bundle.State == BundleState.Released ||
                    (allowNewViaWhitelist && bundle.State == BundleState.New) ||
                    (allowBetaViaWhitelist && bundle.State == BundleState.Beta))
                {
                    matchingBundles.Add(bundle);
                    if (_enableDebugLogging)
                    {
                        _logger.Info("Bundle match: " + bundle.Metadata.OriginalFilename);
                    }
                }
            }

            if (!matchingBundles.Any())
            {
                _logger.Warn("No firmware bundle found that supported all mower board types.");
            }

            return matchingBundles;
        }
        
        private List<RalretraBoxBundleModel> GetMatchingBundles(uint deviceType,
           uint deviceVariant, byte? deviceGroup, IReadOnlyCollection<MowerBoard> boardIds, IEnumerable<RalretraBoxBundleModel> possibleBundles)
        {
            var matchingBundles = new List<RalretraBoxBundleModel>();
            foreach (var bundle in possibleBundles)
            {
                // Bundles without software items have no board types to compare and are skipped.
                if (bundle.Metadata.SoftwarePacket?.SoftwareItems == null)
                    continue;

                // Metadata type 0 never matches, even when deviceType 0 is requested.
                if (bundle.Metadata.DeviceType == 0 || bundle.Metadata.DeviceType != deviceType)
                    continue;

                if (bundle.Metadata.DeviceVariant != deviceVariant)
                    continue;

                // A null deviceGroup accepts bundles of any group.
                if (deviceGroup != null && bundle.Metadata.DeviceGroup != deviceGroup)
                    continue;

                var mowerBoardVersionsSorted = boardIds.Select(i => i.BoardType).ToList();
                // Distinct uses the software items' own equality. new Version(string) throws on a
                // board type that is not a valid version string, which ends the whole selection.
                var bundleBoardIdsSorted = bundle.Metadata.SoftwarePacket.SoftwareItems
                    .Distinct()
                    .Select((i) => new Version(i.BoardType))
                    .ToList();

                if (_enableDebugLogging)
                    _logger.Debug("Check firmware, mower: " + string.Join(", ", mowerBoardVersionsSorted) +
                                  " bundle: " + string.Join(", ", bundleBoardIdsSorted));

                // Except acts as a set difference: a bundle matches when every mower board type is
                // among its types, and extra types are allowed. For example, mower {1.0, 2.1} with
                // bundle {1.0, 2.1, 3.0} matches, but with bundle {1.0} the 2.1 is left over and
                // it does not. With no boards, every bundle that passed the device checks matches.
                if (!boardIds.Any() ||
                    !mowerBoardVersionsSorted.Except(bundleBoardIdsSorted).Any())
                {
                    matchingBundles.Add(bundle);
                    if (_enableDebugLogging)
                    {
                        _logger.Info("Bundle match: " + bundle.Metadata.OriginalFilename);
                    }
                }
            }

            if (!matchingBundles.Any())
            {
                _logger.Warn("No firmware bundle found that supported all mower board types.");
            }

            return matchingBundles;
        }

        /// <summary>
        /// Writes one Info line naming the chosen tier and the bundle filenames;
        /// GroupAndSelectLatestBundle calls it only for a non-empty selection.
        /// </summary>
        private void LogSelectedBundles(IList<RalretraBoxBundleModel> bundles, string state)
        {
            var bundleNames = bundles.Select(i => i.Metadata.OriginalFilename);
            var concatBundles = string.Join(", ", bundleNames);
            _logger.Info("Firmware bundles matching state:" + state + " - " + concatBundles);
        }
    }
}
