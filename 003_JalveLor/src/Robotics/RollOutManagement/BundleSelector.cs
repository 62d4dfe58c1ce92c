/*
 * Picks the software bundle a device should get from a set of candidate bundles, using a rollout
 * whitelist. Firmware candidates are first narrowed by device model and by the boards the device
 * reports. Selection then runs in stages of falling priority: rollout groups matched by serial
 * number, then by product number, then by production-date range, then base branches, then a
 * fallback to the newest bundle created before a cutoff. Each stage requires a minimum bundle
 * state, ranked New < InternalTest < Verification < Beta < Released. Lona and external-software
 * bundles skip base branches and use a named branch plus an optional fallback instead. Apart from
 * the logger, all helpers are static.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using JalveLor.Bundle;
using JalveLor.Exceptions;
using JalveLor.Robotics.Models;
using JalveLor.Robotics.RollOutManagement.Models;

namespace JalveLor.Robotics.RollOutManagement
{
	public class BundleSelector
    {
		/// <summary>
		/// Shrinks each bundle to filename, state and id so that debug logs of candidate lists stay
		/// small.
		/// </summary>
		private static readonly Func<RalretraBoxBundleModel, object> _bundleToLogObject = (b => new { b.Metadata.OriginalFilename, b.State, b.Id });
		private static readonly ILogger _defaultLogger = LogManager.GetCurrentClassLogger();
		private readonly ILogger _logger;

		/// <summary>
		/// When no logger is passed, the shared class logger is used.
		/// </summary>
		public BundleSelector(ILogger logger = null)
        {
			_logger = logger ?? _defaultLogger;
        }

		/// <summary>
		/// Used only to log a warning; bundles are not excluded because a board reports version
		/// 0.0.
		/// </summary>
		public static bool HasUnsupportedBoardTypes(IEnumerable<MowerBoard> boards)
		{
			return boards.Any(v => v.BoardType == new Version("0.0"));
		}

		public BundleMatch GetMatchingFirmwareBundleForDevice(
			RollOutManagementWhitelist rollOutManagementWhitelist,
			IReadOnlyCollection<RalretraBoxBundleModel> possibleFirmwareBundles,
			IReadOnlyCollection<MowerBoard> boards,
			byte? deviceGroup,
			uint deviceType,
			uint deviceVariant,
			uint serialNumber,
			string productNumber,
			BundleState minimumWhiteListState,
			BundleState minimumBundleState)
        {
			// The anonymous object is logged as a structured property through the @ destructuring
			// operator.
			_logger.Debug("Resolving firmware bundle for device: {@device}", new { serialNumber, deviceGroup, deviceType, deviceVariant, productNumber });
			List<RalretraBoxBundleModel> possibleFirmwareBundlesForDevice =
				FilterPossibleFirmwareBundlesForDevice(_logger, possibleFirmwareBundles, deviceGroup, deviceType, deviceVariant, boards, false);
			
			// The cast gives the ?? chain a common type across the three match kinds. Rollout
			// groups outrank base branches, which outrank the fallback. Taking the first rollout
			// match yields the newest one, since that list is sorted newest first. The result is
			// null only when all three stages find nothing.
			return TryAndMatchRolloutAssignedBundles(rollOutManagementWhitelist, possibleFirmwareBundlesForDevice, minimumWhiteListState, serialNumber, productNumber).FirstOrDefault() ??
				   (BundleMatch)TryMatchBaseBranchBundle(rollOutManagementWhitelist.BaseBranches, possibleFirmwareBundlesForDevice, minimumBundleState) ??
				   TryMatchFallbackBundle(possibleFirmwareBundlesForDevice, minimumBundleState, rollOutManagementWhitelist.CutOffDate);
        }

		/// <summary>
		/// Returns one match per language group rather than a single bundle, using the
		/// classic-filename rule when no boards are reported. Base branches are never consulted on
		/// this path.
		/// </summary>
		public IReadOnlyCollection<BundleMatch> GetMatchingClassicMowerFirmwareBundles(
			RollOutManagementWhitelist rollOutManagementWhitelist,
			IReadOnlyCollection<RalretraBoxBundleModel> possibleFirmwareBundles,
			IReadOnlyCollection<MowerBoard> boards,
			byte? deviceGroup,
			uint deviceType,
			uint deviceVariant,
			uint serialNumber,
			string productNumber,
			BundleState minimumWhiteListState,
			BundleState minimumBundleState)
        {
			_logger.Debug("Resolving firmware bundle for classic mower: {@device}", new { serialNumber, deviceGroup, deviceType, deviceVariant, productNumber });
			List<RalretraBoxBundleModel> possibleFirmwareBundlesForDevice =
				FilterPossibleFirmwareBundlesForDevice(_logger, possibleFirmwareBundles, deviceGroup, deviceType, deviceVariant, boards, true);
			
			IReadOnlyCollection<BundleMatch> result = TryAndMatchRolloutAssignedBundles(rollOutManagementWhitelist, possibleFirmwareBundlesForDevice, minimumWhiteListState, serialNumber, productNumber);

			if (result.Any())
			{
				// If rollout groups matched anything, only those matches are reduced per language
				// group; fallback bundles are not mixed in.
				return GetLatestBundlesByLanguageGroupName(result);
			}
			
			// With no cutoff on the whitelist, the current local time is used, so any allowed
			// bundle created before now qualifies.
			DateTime effectiveCutOffDate = rollOutManagementWhitelist.CutOffDate ?? DateTime.Now;
			
			return GetLatestBundlesByLanguageGroupName(
				possibleFirmwareBundlesForDevice
					.Where(b => IsAllowedBundleState(b, minimumBundleState) && (b.Metadata.CreationDate < effectiveCutOffDate))
					.OrderByDescending(b => b.Metadata.CreationDate)
					.Select(b => new FallbackBundleMatch(b))
					.ToList());
        }

		public IReadOnlyCollection<RalretraBoxBundleModel> GetPossibleBundlesForDevice(
			IReadOnlyCollection<RalretraBoxBundleModel> possibleBundles,
			IReadOnlyCollection<MowerBoard> boards,
			byte? deviceGroup,
			uint deviceType,
			uint deviceVariant,
			BundleState minimumBundleState)
        {
			// Plain candidate list with no rollout rules applied: model and board filtering with
			// non-classic handling, then the minimum-state check.
			return FilterPossibleFirmwareBundlesForDevice(_logger, possibleBundles, deviceGroup, deviceType, deviceVariant, boards, false)
				.Where(b => IsAllowedBundleState(b, minimumBundleState))
				.ToList();
        }

		public BundleMatch GetMatchingLonaBundleForDevice(
			RollOutManagementWhitelist rollOutManagementWhitelist,
			IReadOnlyCollection<RalretraBoxBundleModel> possibleLonaBundles,
			uint deviceType,
			uint serialNumber,
			string productNumber,
			string branch,
			BundleState minimumWhiteListState,
			BundleState minimumBundleState,
			bool allowFallbackMatch)
		{
			// Lona bundles are filtered by device type alone; a bundle with no DeviceType is
			// compared as 0.
			List<RalretraBoxBundleModel> possibleLonaBundlesForDevice = possibleLonaBundles
				.Where(bundleModel => bundleModel.Metadata.DeviceType.GetValueOrDefault() == deviceType)
				.ToList();

			BundleMatch matchingRolloutAssignedBundle =
				TryAndMatchRolloutAssignedBundles(rollOutManagementWhitelist, possibleLonaBundlesForDevice, minimumWhiteListState, serialNumber, productNumber)
					.FirstOrDefault();
			
			if (matchingRolloutAssignedBundle != null)
			{
				return matchingRolloutAssignedBundle;
			}

			BranchBundleMatch branchMatchedBundle = TryMatchExternalSoftwareBundlesOnBranch(possibleLonaBundlesForDevice, minimumBundleState, branch);

			if (branchMatchedBundle != null)
			{
				return branchMatchedBundle;
			}
			
			// Unlike the firmware fallback, this applies no cutoff date. The result is null when
			// fallback is disabled or no bundle meets the minimum state.
			return allowFallbackMatch && possibleLonaBundlesForDevice.Any() ? possibleLonaBundlesForDevice
					.Where(bundleModel => IsAllowedBundleState(bundleModel, minimumBundleState)).OrderByDescending(b => b.Metadata.CreationDate)
					.Select(b => new FallbackBundleMatch(b))
					.FirstOrDefault() :
				null;
		}

		public BundleMatch GetMatchingExternalSoftware(
			RollOutManagementWhitelist rollOutManagementWhitelist,
			IReadOnlyCollection<RalretraBoxBundleModel> possibleExternalSoftwareBundles,
			uint serialNumber,
			string productNumber,
			string branch,
			BundleState minimumWhiteListState,
			BundleState minimumBundleState,
			bool allowFallbackMatch)
        {
			// Same order as the Lona path, but the candidates are used as given, with no device
			// filtering.
			BundleMatch matchingRolloutAssignedBundle =
				TryAndMatchRolloutAssignedBundles(rollOutManagementWhitelist, possibleExternalSoftwareBundles, minimumWhiteListState, serialNumber, productNumber)
					.FirstOrDefault();

			if (matchingRolloutAssignedBundle != null)
			{
				return matchingRolloutAssignedBundle;
			}
			
			BranchBundleMatch branchMatchedBundle = TryMatchExternalSoftwareBundlesOnBranch(possibleExternalSoftwareBundles, minimumBundleState, branch);

			if (branchMatchedBundle != null)
			{
				return branchMatchedBundle;
			}
			
			return allowFallbackMatch ? possibleExternalSoftwareBundles
					.Where(bundleModel => IsAllowedBundleState(bundleModel, minimumBundleState)).OrderByDescending(b => b.Metadata.CreationDate)
					.Select(b => new FallbackBundleMatch(b))
					.FirstOrDefault() :
				null;
		}

		/// <summary>
		/// Works in two modes. If boards are reported, a bundle must match the model and cover
		/// every reported board. If not, it must match the model and its filename classic check
		/// must agree with isClassicMower.
		/// </summary>
		private static List<RalretraBoxBundleModel> FilterPossibleFirmwareBundlesForDevice(ILogger logger, IEnumerable<RalretraBoxBundleModel> possibleBundles,
			byte? deviceGroup, uint deviceType, uint deviceVariant, IReadOnlyCollection<MowerBoard> boards, bool isClassicMower)
        {
			logger.IfLog(HasUnsupportedBoardTypes(boards), LogLevel.Warn, "Connected mower has unsupported board types (0.0)");

			List<Version> boardsOnDevice = boards.Select(x => x.BoardType).ToList();

			List<RalretraBoxBundleModel> result;
			
			if (boardsOnDevice.Any())
			{
				result = possibleBundles
					.Where(b => IsModelMatch(b.Metadata, deviceGroup, deviceType, deviceVariant))
					.Where(b => IsBoardMatch(b.Metadata, boardsOnDevice))
					.ToList();

				logger.Debug("Available bundles for device: {@bundles}", result.Select(_bundleToLogObject));

				return result;
			}
			
			// With no board data there is nothing to check compatibility against, so the
			// filename-based classic split is the only extra filter.
			logger.Warn("No boards detected when trying to identify firmware bundle.");

			result = possibleBundles
				.Where(b => IsModelMatch(b.Metadata, deviceGroup, deviceType, deviceVariant))
				.Where(b => (isClassicMower ? IsClassicBundle(b.Metadata) : !IsClassicBundle(b.Metadata)))
				.ToList();

			logger.Debug("Available bundles for device without boards: {@bundles}", result.Select(_bundleToLogObject));

			return result;
		}

		/// <summary>
		/// A bundle with no LanguageGroup falls in one group keyed by null. Example: A (en, Jan), B
		/// (en, Mar) and C (de, Feb) give B and C. Groups keep the order in which they first appear
		/// in the input.
		/// </summary>
		private static IReadOnlyCollection<BundleMatch> GetLatestBundlesByLanguageGroupName(IEnumerable<BundleMatch> bundles)
		{
			return bundles.GroupBy(bundleMatch => bundleMatch.Bundle.Metadata.LanguageGroup?.Name)
				.Select(bundleMatchesByLanguageGroupName =>
					bundleMatchesByLanguageGroupName.OrderByDescending(bundleMatch => bundleMatch.Bundle.Metadata.CreationDate).First()).ToList();
		}

		/// <summary>
		/// Compares ranks rather than enum values. It throws if either state is Undefined or
		/// unknown, so callers must never pass Undefined as a minimum.
		/// </summary>
		private static bool IsAllowedBundleState(RalretraBoxBundleModel bundle, BundleState minimumBundleState)
        {
			return (BundleEnumToValue(bundle.State) >= BundleEnumToValue(minimumBundleState));
		}

		private static bool IsModelMatch(Metadata metadata, byte? deviceGroup, uint deviceType, uint deviceVariant)
        {
            // A null deviceGroup matches every bundle's group; type and variant must always be
            // equal.
            return (!deviceGroup.HasValue || (metadata.DeviceGroup == deviceGroup)) &&
                  (metadata.DeviceType == deviceType) && (metadata.DeviceVariant == deviceVariant);
        }

        /// <summary>
        /// A bundle may list extra boards, but it must cover every board on the device. Example:
        /// device {1.0, 2.1} matches bundle items {1.0, 2.1, 3.0} but not {1.0}. This runs only
        /// with a non-empty board list, so a bundle with no SoftwarePacket never matches. new
        /// Version throws on a malformed BoardType string.
        /// </summary>
        private static bool IsBoardMatch(Metadata metadata, IEnumerable<Version> boardsOnDevice)
        {
            List<Version> boardsInBundle = (metadata.SoftwarePacket?.SoftwareItems ?? new List<SoftwareItem>())
				.Select(x => new Version(x.BoardType)).ToList();
			
			return boardsOnDevice.All(x => boardsInBundle.Contains(x));
        }

        private static bool IsClassicBundle(Metadata metadata)
        {
            // Substring test, case-insensitive under the current culture.
            return metadata.OriginalFilename.IndexOf("classic", StringComparison.CurrentCultureIgnoreCase) > -1;
        }

		/// <summary>
		/// Ranks come from this switch, not from the enum's numeric values, so every new state must
		/// be added here or comparisons throw.
		/// </summary>
		private static int BundleEnumToValue(BundleState state)
		{
			switch (state)
			{
				case BundleState.New:
					return 0;
				case BundleState.InternalTest:
					return 1;
				case BundleState.Verification:
					return 2;
				case BundleState.Beta:
					return 3;
				case BundleState.Released:
					return 4;
				case BundleState.Undefined:
				default:
					throw new JalveLorException($"Unhandled bundle state {(int)state}-{state}");
			}
		}

		/// <summary>
		/// A null base-branch list counts as empty and gives null. A bundle must meet both its
		/// branch's own state and minimumBundleState; the newest such bundle wins.
		/// </summary>
		private static BaseBranchBundleMatch TryMatchBaseBranchBundle(IReadOnlyCollection<RolloutBranch> baseBranches,
			IReadOnlyCollection<RalretraBoxBundleModel> allowedAndMatchingPossibleBundles, BundleState minimumBundleState)
        {
			return FilterFirmwareBundlesForBranch(allowedAndMatchingPossibleBundles, (baseBranches ?? new List<RolloutBranch>()))
				.Where(b=> IsAllowedBundleState(b, minimumBundleState))
				.Select(b => new BaseBranchBundleMatch(b.Metadata.Branch, b))
				.OrderByDescending(m => m.Bundle.Metadata.CreationDate)
				.FirstOrDefault();
		}

		/// <summary>
		/// Tries serial-number groups, then product-number groups, then date groups, and returns
		/// the first non-empty result. Only bundles at or above minimumWhiteListState take part, so
		/// a bundle below it is never rollout-assigned.
		/// </summary>
		private static IReadOnlyCollection<BundleMatch> TryAndMatchRolloutAssignedBundles(RollOutManagementWhitelist rollOutManagementWhitelist,
			IReadOnlyCollection<RalretraBoxBundleModel> possibleFirmwareBundlesForDevice, BundleState minimumWhiteListState,
			uint serialNumber, string productNumber)
        {
			List<RalretraBoxBundleModel> allowedAndMatchingPossibleBundles = possibleFirmwareBundlesForDevice
				.Where(bundleModel => IsAllowedBundleState(bundleModel, minimumWhiteListState))
				.ToList();

			IReadOnlyCollection<SerialNumberBundleMatch> matchedSerialNumberBundles
				= MatchBundlesOnRolloutGroups(
					rollOutManagementWhitelist.SerialNumberGroups ?? new List<SerialnumberGroup>(),
					allowedAndMatchingPossibleBundles,
					g => g.SerialNumbers.Contains(serialNumber),
					(groupName, selectionType, bundle) => new SerialNumberBundleMatch(groupName, selectionType, bundle));

			if (matchedSerialNumberBundles.Any())
			{
				return matchedSerialNumberBundles;
			}

			IReadOnlyCollection<ProductNumberBundleMatch> matchedProductNumberBundles
				= MatchBundlesOnRolloutGroups(
					rollOutManagementWhitelist.PncGroups ?? new List<PncGroup>(),
					allowedAndMatchingPossibleBundles,
					g => g.ContainsPnc(productNumber),
					(groupName, selectionType, bundle) => new ProductNumberBundleMatch(groupName, selectionType, bundle));

			if (matchedProductNumberBundles.Any())
			{
				return matchedProductNumberBundles;
			}
			
			return MatchBundlesOnRolloutGroups(
				rollOutManagementWhitelist.DateGroups ?? new List<DateGroup>(),
				allowedAndMatchingPossibleBundles,
				g =>
				{
					// Date groups are serial-number ranges: Start and Stop are scaled by 100000
					// and the range is half-open. Example: Start 1803 and Stop 1806 match serials
					// 180300000 through 180599999.
					int start = g.Start * 100000;
					int stop = g.Stop * 100000;
					return (start <= serialNumber) && (serialNumber < stop);
				},
				(groupName, selectionType, bundle) => new ProductionDateBundleMatch(groupName, selectionType, bundle));
        }
		
		/// <summary>
		/// Within matched groups, explicitly listed bundle ids take priority over branches. Branch
		/// matching runs only when no explicit id resolves to an allowed candidate. Results are
		/// sorted newest first, which callers rely on when taking the first element.
		/// </summary>
		private static IReadOnlyCollection<TBundleMatch> MatchBundlesOnRolloutGroups<TRolloutGroup, TBundleMatch>(
			IEnumerable<TRolloutGroup> rolloutGroups, IEnumerable<RalretraBoxBundleModel> allowedAndMatchingPossibleBundles,
			Func<TRolloutGroup, bool> groupMatcher, Func<string, BundleMatchSelectionType, RalretraBoxBundleModel, TBundleMatch> matchCreator)
			where TRolloutGroup : RollOutGroup
			where TBundleMatch : BundleMatch
		{
			List<TRolloutGroup> matchedGroups = rolloutGroups.Where(groupMatcher).ToList();

			var bundlesFromExplicitGroupMatching = matchedGroups
				.Where(g => g.Bundles?.Any() ?? false)
				.SelectMany(g => g.Bundles.Select(b => new { GroupName = g.Name, Bundle = allowedAndMatchingPossibleBundles.FirstOrDefault(x => x.Id == b) }))
				.Where(pair => pair.Bundle != null)
				.Distinct()
				.ToList();

			if (bundlesFromExplicitGroupMatching.Any())
			{
				return bundlesFromExplicitGroupMatching
					.OrderByDescending(pair => pair.Bundle.Metadata.CreationDate)
					.Select(pair => matchCreator(pair.GroupName, BundleMatchSelectionType.Explicit, pair.Bundle))
					.ToList();
			}

			// Groups without branches add nothing; if no group has a matching branch, the result
			// is empty.
			return matchedGroups
				.Where(g => g.Branches?.Any() ?? false)
				.SelectMany(g => FilterFirmwareBundlesForBranch(allowedAndMatchingPossibleBundles, g.Branches).Select(b => new { GroupName = g.Name, Bundle = b }))
				.Distinct()
				.OrderByDescending(pair => pair.Bundle.Metadata.CreationDate)
				.Select(pair => matchCreator(pair.GroupName, BundleMatchSelectionType.Branch, pair.Bundle))
				.ToList();
		}

		private static IEnumerable<RalretraBoxBundleModel> FilterFirmwareBundlesForBranch(
			IEnumerable<RalretraBoxBundleModel> possibleFirmwareBundlesForDevice, IReadOnlyCollection<RolloutBranch> rolloutBranches)
        {
			// Branch names are compared case-insensitively, and each bundle must also meet the
			// state set on that rollout branch.
			return possibleFirmwareBundlesForDevice.Where(b => rolloutBranches.Any(rb => string.Equals(rb.Name, b.Metadata.Branch, StringComparison.InvariantCultureIgnoreCase)
				&& IsAllowedBundleState(b, rb.BundleState)));
		}

		private static BranchBundleMatch TryMatchExternalSoftwareBundlesOnBranch(IEnumerable<RalretraBoxBundleModel> possibleExternalSoftwareBundlesForDevice,
			BundleState minimumBundleState, string branchName)
		{
			// A blank or whitespace branch name disables branch matching, so the caller moves on
			// to the fallback.
			if (string.IsNullOrWhiteSpace(branchName))
            {
				return null;
            }

			// Unlike FilterFirmwareBundlesForBranch, this branch comparison is exact and
			// case-sensitive.
			return possibleExternalSoftwareBundlesForDevice
				.Where(b => b.Metadata.Branch == branchName && IsAllowedBundleState(b, minimumBundleState))
				.OrderByDescending(b => b.Metadata.CreationDate)
				.Select(b => new BranchBundleMatch(b.Metadata.Branch, b))
				.FirstOrDefault();
		}

		/// <summary>
		/// Picks the newest allowed bundle created strictly before the cutoff, or the current time
		/// when there is no cutoff; null if none qualifies.
		/// </summary>
		private static BundleMatch TryMatchFallbackBundle(IReadOnlyCollection<RalretraBoxBundleModel> possibleFirmwareBundlesForDevice, BundleState minimumBundleState, DateTime? cutOffDate)
        {
			DateTime effectiveCutOffDate = cutOffDate ?? DateTime.Now;
			
			return possibleFirmwareBundlesForDevice
				.Where(b => IsAllowedBundleState(b, minimumBundleState) && (b.Metadata.CreationDate < effectiveCutOffDate))
				.OrderByDescending(b => b.Metadata.CreationDate)
				.Select(b => new FallbackBundleMatch(b))
				.FirstOrDefault();
        }
    }
}
