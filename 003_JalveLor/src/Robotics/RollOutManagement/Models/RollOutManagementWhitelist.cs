/*
 * Deserialized roll-out whitelist whose obsolete filtering methods find which groups a mower falls
 * into by serial number, product number and serial-number range, and turn each hit into a
 * FilterResult of bundles. FilterBundlesWithWhitelist runs the three group scans in that order.
 * Each scan skips non-matching groups and locked groups whose state is not allowed in their
 * environment. For a hit it logs the group, passes a WhiteListMatch to the caller's callback and
 * records the group's bundle ids. IntermediateFilterResult then turns those ids, or the locked
 * state, into bundle models.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using JalveLor.Bundle;
using JalveLor.Robotics.Cloud.RollOutManagement;

namespace JalveLor.Robotics.RollOutManagement.Models
{
    /// <summary>
    /// With OptIn, only members marked JsonProperty take part in Json.NET serialization.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RollOutManagementWhitelist
    {
        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("dateGroups")]
        public List<DateGroup> DateGroups { get; set; }

        [JsonProperty("serialNumberGroups")]
        public List<SerialnumberGroup> SerialNumberGroups { get; set; }

        [JsonProperty("pncGroups")]
        public List<PncGroup> PncGroups { get; set; }

        [JsonProperty("baseBranches")]
        public List<RolloutBranch> BaseBranches { get; set; }

        [JsonProperty("cutOffDate")]
        public DateTime? CutOffDate { get; set; }

        [Obsolete]
        public List<FilterResult> FilterBundlesWithWhitelist(
            List<RalretraBoxBundleModel> bundles,
            uint serialNumber,
            string productNumber,
            Action<WhiteListMatch> whiteListHitAction,
            NLog.ILogger logger
        )
        {
            // Results accumulate in scan order: serial-number matches first, then product-number,
            // then date groups. A mower in several groups gets one FilterResult per group, and no
            // match gives an empty list.
            var output = new List<FilterResult>();

            var serialnumberGroups = GetWhitelistSerialNumberGroupMatches(
                serialNumber,
                whiteListHitAction,
                logger
            );

            if (serialnumberGroups.Any())
            {
                foreach (var intermediateFilterResult in serialnumberGroups)
                {
                    var filterResult = intermediateFilterResult.ConvertToFilterResult(bundles);
                    output.Add(filterResult);
                }
            }

            // Hyphens are stripped so the value can match PncList entries, which the helper cleans
            // the same way on load. A null product number stays null.
            var pncGroups = GetWhitelistPncGroupMatches(
                productNumber?.Replace("-", ""),
                whiteListHitAction,
                logger
            );

            if (pncGroups.Any())
            {
                foreach (var intermediateFilterResult in pncGroups)
                {
                    var filterResult = intermediateFilterResult.ConvertToFilterResult(bundles);
                    output.Add(filterResult);
                }
            }

            var dateGroups = GetWhitelistDateGroupsMatches(
                serialNumber,
                whiteListHitAction,
                logger
            );

            if (dateGroups.Any())
            {
                foreach (var intermediateFilterResult in dateGroups)
                {
                    var filterResult = intermediateFilterResult.ConvertToFilterResult(bundles);
                    output.Add(filterResult);
                }
            }

            return output;
        }

        [Obsolete]
        private List<IntermediateFilterResult> GetWhitelistPncGroupMatches(
            string pnc,
            Action<WhiteListMatch> whiteListHitAction,
            NLog.ILogger logger
        )
        {
            var output = new List<IntermediateFilterResult>();

            // Membership uses exact List.Contains rather than PncGroup.ContainsPnc, so it depends
            // on both sides being free of hyphens.
            foreach (var pncGroup in PncGroups)
            {
                if (!pncGroup.PncList.Contains(pnc))
                {
                    continue;
                }

                // A locked group whose state is missing or not allowed for its environment is
                // skipped entirely; it is not treated as an id-based match.
                if (
                    pncGroup.IsLockedOnState
                    && IsLockedOnStateValid(pncGroup.BundleState, pncGroup.Environment) == false
                )
                {
                    continue;
                }

                logger.Info("Roll out management whitelist pnc group match. \nGroup: " + pncGroup.Name);

                var match = new WhiteListMatch()
                {
                    GroupType = RollOutManagementWhitelistGroupType.ProductNumber,
                    Name = pncGroup.Name,
                    Id = pncGroup.Id,
                    IsLockedOnState = pncGroup.IsLockedOnState,
                    BundleState = pncGroup.BundleState
                };

                // The callback sees each match as soon as it is found, before its bundles are
                // resolved.
                whiteListHitAction.Invoke(match);

                // BundleIds refers to the group's own list rather than a copy.
                var tuple = new IntermediateFilterResult()
                {
                    BundleIds = pncGroup.Bundles,
                    WhiteListMatch = match
                };

                output.Add(tuple);
            }

            return output;
        }

        [Obsolete]
        private List<IntermediateFilterResult> GetWhitelistSerialNumberGroupMatches(
            uint serialNumber,
            Action<WhiteListMatch> whiteListHitAction,
            NLog.ILogger logger
        )
        {
            var output = new List<IntermediateFilterResult>();

            foreach (var snContainer in SerialNumberGroups)
            {
                // The serial number must appear exactly in the group's list; there is no range or
                // prefix matching here.
                if (!snContainer.SerialNumbers.Contains(serialNumber))
                {
                    continue;
                }

                if (
                    snContainer.IsLockedOnState
                    && IsLockedOnStateValid(snContainer.BundleState, snContainer.Environment) == false
                )
                {
                    continue;
                }

                logger.Info(
                    "Roll out management whitelist serialnumber group match. \nGroup: " + snContainer.Name
                );

                var match = new WhiteListMatch()
                {
                    GroupType = RollOutManagementWhitelistGroupType.SerialNumber,
                    Name = snContainer.Name,
                    Id = snContainer.Id,
                    IsLockedOnState = snContainer.IsLockedOnState,
                    BundleState = snContainer.BundleState
                };

                whiteListHitAction.Invoke(match);

                var tuple = new IntermediateFilterResult()
                {
                    BundleIds = snContainer.Bundles,
                    WhiteListMatch = match
                };

                output.Add(tuple);
            }

            return output;
        }

        [Obsolete]
        private List<IntermediateFilterResult> GetWhitelistDateGroupsMatches(
            uint serialNumber,
            Action<WhiteListMatch> whiteListHitAction,
            NLog.ILogger logger
        )
        {
            var output = new List<IntermediateFilterResult>();

            foreach (var dateGroup in DateGroups)
            {
                // Start and Stop scale to serial numbers, so Start 2105 and Stop 2106 give
                // 210500000 to 210600000. The int product stays in range only for values up to
                // 21474.
                int start = dateGroup.Start * 100000;
                int stop = dateGroup.Stop * 100000;

                // The uint and int operands are compared as long, so the test is numeric. The
                // range is half-open: in the example, 210599999 matches but 210600000 does not.
                if (serialNumber < start || serialNumber >= stop)
                {
                    continue;
                }

                if (
                    dateGroup.IsLockedOnState
                    && IsLockedOnStateValid(dateGroup.BundleState, dateGroup.Environment) == false
                )
                {
                    continue;
                }

                logger.Info(
                    "Roll out management whitelist date group match. \nGroup: "
                    + dateGroup.Name
                    + ", \n"
                    + $"Span: {start}-{stop}"
                );

                var match = new WhiteListMatch()
                {
                    GroupType = RollOutManagementWhitelistGroupType.DateRange,
                    Name = dateGroup.Name,
                    Id = dateGroup.Id,
                    IsLockedOnState = dateGroup.IsLockedOnState,
                    BundleState = dateGroup.BundleState
                };

                whiteListHitAction.Invoke(match);

                var tuple = new IntermediateFilterResult()
                {
                    BundleIds = dateGroup.Bundles,
                    WhiteListMatch = match
                };

                output.Add(tuple);
            }
            return output;
        }

        /// <summary>
        /// A locked state is allowed only if it is present. Production accepts Released or Beta,
        /// and any other environment also accepts Verification and New. Example: a Production group
        /// locked on New is rejected, so that group never matches.
        /// </summary>
        private bool IsLockedOnStateValid(BundleState? bundleState, EnvironmentType environment)
        {
            if (!bundleState.HasValue)
            {
                return false;
            }

            if (environment == EnvironmentType.Production)
            {
                return bundleState == BundleState.Released || bundleState == BundleState.Beta;
            }

            return new List<BundleState>
            {
                BundleState.Released,
                BundleState.Beta,
                BundleState.Verification,
                BundleState.New
            }.Contains(bundleState.Value);
        }
    }
}
