/*
 * Converts whitelist groups between the public WhiteListGroupItem model and the JSON-shaped
 * WhiteListGroupItemInternal. Going in, environment and group type text is parsed into enums and
 * the integer state into BundleState. Going out, enums are written as their names and the state as
 * its number, so each direction reads the other's output. In both directions the group type
 * decides which single configuration is copied, and the other two stay null. Unparseable text or
 * an unhandled group type throws instead of producing a partial item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalveLor.Bundle;
using JalveLor.Robotics.Cloud.RollOutManagement;
using JalveLor.Robotics.RollOutManagement;
using JalveLor.Robotics.RollOutManagement.Models;

namespace JalveLor.Robotics.Cloud.RollOutManagement.Internal
{
    internal static class RollOutManagementExtensions
    {
        /// <summary>
        /// A null source yields an empty list. Otherwise the result is an array built at once, so a
        /// bad item throws here and not during later enumeration.
        /// </summary>
        internal static IEnumerable<WhiteListGroupItem> ToWhiteListGroupItems(this IEnumerable<WhiteListGroupItemInternal> items)
        {
            if (items == null)
            {
                return new List<WhiteListGroupItem>();
            }

            return items.Select(ToWhiteListGroupItem).ToArray();
        }

        internal static WhiteListGroupItem ToWhiteListGroupItem(this WhiteListGroupItemInternal item)
        {
            var groupItem = new WhiteListGroupItem
            {
                Id = item.Id,
                Name = item.Name,
                Enabled = item.Enabled,

                Environment = GetEnvironment(item.Environment),
                GroupType = GetGroupType(item.GroupType),
            };

            // Missing bundle or branch lists become empty sequences, so the public item never
            // holds null for them.
            groupItem.Bundles = item.Bundles?.ToList() ?? Enumerable.Empty<string>();
            groupItem.Branches = item.Branches?.ToList() ?? Enumerable.Empty<RolloutBranch>();

            groupItem.IsLockedOnState = item.IsLockedOnState;
            groupItem.BundleState = GetBundleState(item.BundleState);
            groupItem.DeviceType = item.DeviceType;
            groupItem.DeviceVariant = item.DeviceVariant;

            switch (groupItem.GroupType)
            {
                // A serial-number group with no stored generated flag reads as false. Missing
                // number or note lists stay null.
                case RollOutManagementWhitelistGroupType.SerialNumber:
                    groupItem.SerialNumberConfiguration = new SerialNumberConfiguration
                    {
                        SerialNumbers = item.SerialNumbers?.ToArray(),
                        Notes = item.Notes?.ToArray(),
                        ContainsGeneratedSerialNumbers = item.ContainsGeneratedSerialNumbers ?? false,
                        ManuallyEnteredSerialNumbers = item.ManuallyEnteredSerialNumbers?.ToArray(),
                    };
                    break;
                case RollOutManagementWhitelistGroupType.ProductNumber:
                    groupItem.ProductNumberConfiguration = new ProductNumberConfiguration
                    {
                        ProductNumbers = item.ProductNumbers?.ToArray()
                    };
                    break;
                // Missing date bounds default to 0. For example, a stored group with only start 5
                // becomes the range 5 to 0.
                case RollOutManagementWhitelistGroupType.DateRange:
                    groupItem.DateRangeConfiguration = new DateRangeConfiguration
                    {
                        Start = item.DateRangeStart ?? 0,
                        Stop = item.DateRangeStop ?? 0
                    };
                    break;
                // Reached for a group type that parsed but has no configuration case here.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return groupItem;
        }

        internal static WhiteListGroupItemInternal ToWhiteListGroupItemInternal(this WhiteListGroupItem item)
        {
            var groupItem = new WhiteListGroupItemInternal
            {
                Id = item.Id,
                Name = item.Name,
                Enabled = item.Enabled,

                Environment = item.Environment.ToString(),
            };

            // These enum names are parsed back, ignoring case, by GetGroupType and GetEnvironment.
            groupItem.GroupType = item.GroupType.ToString();
            groupItem.Bundles = item.Bundles?.ToList() ?? Enumerable.Empty<string>();
            groupItem.Branches = item.Branches?.ToList() ?? Enumerable.Empty<RolloutBranch>();

            groupItem.IsLockedOnState = item.IsLockedOnState;
            groupItem.BundleState = item.BundleState == null ? null : (int)item.BundleState.Value;
            groupItem.DeviceType = item.DeviceType;
            groupItem.DeviceVariant = item.DeviceVariant;

            // A missing configuration object leaves the stored lists null, which the JSON then
            // omits. A missing date range is stored as 0 to 0.
            switch (item.GroupType)
            {
                case RollOutManagementWhitelistGroupType.SerialNumber:
                    groupItem.SerialNumbers = item.SerialNumberConfiguration?.SerialNumbers?.ToArray();
                    groupItem.Notes = item.SerialNumberConfiguration?.Notes?.ToArray();
                    // Copied as nullable, so a group without a serial-number configuration writes
                    // no generated flag at all.
                    groupItem.ContainsGeneratedSerialNumbers = item.SerialNumberConfiguration?.ContainsGeneratedSerialNumbers;
                    groupItem.ManuallyEnteredSerialNumbers = item.SerialNumberConfiguration?.ManuallyEnteredSerialNumbers?.ToArray();
                    break;
                case RollOutManagementWhitelistGroupType.ProductNumber:
                    groupItem.ProductNumbers = item.ProductNumberConfiguration?.ProductNumbers?.ToArray();
                    break;
                case RollOutManagementWhitelistGroupType.DateRange:
                    groupItem.DateRangeStart = item.DateRangeConfiguration?.Start ?? 0;
                    groupItem.DateRangeStop = item.DateRangeConfiguration?.Stop ?? 0;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return groupItem;
        }

        /// <summary>
        /// Parses ignoring case. When parsing fails, it throws ArgumentException naming the text.
        /// </summary>
        private static RollOutManagementWhitelistGroupType GetGroupType(string groupType)
        {
            RollOutManagementWhitelistGroupType type;
            if (Enum.TryParse(groupType, true, out type))
            {
                return type;
            }

            throw new ArgumentException("Unknown group type " + groupType);
        }

        private static EnvironmentType GetEnvironment(string environment)
        {
            EnvironmentType type;
            if (Enum.TryParse(environment, true, out type))
            {
                return type;
            }

            throw new ArgumentException("Unknown environment " + environment);
        }

        /// <summary>
        /// A null stored state stays null. Otherwise the number is parsed into BundleState through
        /// its string form.
        /// </summary>
        private static BundleState? GetBundleState(int? state)
        {
            if (!state.HasValue)
            {
                return null;
            }

            BundleState bundleState;
            if (Enum.TryParse(state.ToString(), out bundleState))
            {
                return bundleState;
            }

            throw new ArgumentException($"Unknown bundle state {state}");
        }
    }
}
