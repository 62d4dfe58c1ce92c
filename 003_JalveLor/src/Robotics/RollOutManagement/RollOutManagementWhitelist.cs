/*
 * Holds one process-wide roll-out whitelist read from a BSON file. Init records the path and loads
 * the file, and UpdateWhiteList reloads from the same path. A missing file or a deserialization
 * exception leaves the previous whitelist in place. The extension class ranks a set of matched
 * group types.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using NLog;
using System;
using System.IO;
using System.Linq;
using JalveLor.Robotics.RollOutManagement.Models;

namespace JalveLor.Robotics.RollOutManagement
{
    public static class RollOutManagementWhitelistHelper
    {
        private static readonly NLog.Logger _logger =
            NLog.LogManager.GetCurrentClassLogger();
        private static string _whitelistFilePath;
        private static bool _initialized;

        public static RollOutManagementWhitelist RollOutManagementWhitelist { get; private set; }

        /// <summary>
        /// Init must run before UpdateWhiteList. Until it does, loading only logs a warning and the
        /// whitelist stays as it was.
        /// </summary>
        public static void Init(string whitelistFilePath)
        {
            _initialized = true;
            _whitelistFilePath = whitelistFilePath;
            LoadWhitelist();
        }

        public static void UpdateWhiteList()
        {
            LoadWhitelist();
        }

        /// <remarks>
        /// !WARNING!
        /// <br/>
        /// Never use this method in production code!
        /// </remarks>
        internal static void UnitTestOverrideRollOutManagement(RollOutManagementWhitelist rollOutManagementWhitelist)
        {
            RollOutManagementWhitelist = rollOutManagementWhitelist;
        }

        /// <summary>
        /// Failures are logged and never rethrown, so callers cannot tell from the call whether the
        /// whitelist changed.
        /// </summary>
        private static void LoadWhitelist()
        {
            if (_initialized == false)
            {
                _logger.Warn("Roll out management whitelist not initialized");
                return;
            }

            if (!File.Exists(_whitelistFilePath))
            {
                _logger.Warn("Roll out management whitelist file do not exist, Path: " + _whitelistFilePath);
                return;
            }

            try
            {
                using (var fileStream = new FileStream(_whitelistFilePath, FileMode.Open, FileAccess.Read))
                {
                    // The file holds BSON, so BsonDataReader feeds Json.NET's serializer directly,
                    // with no text step.
                    using (var reader = new BsonDataReader(fileStream))
                    {
                        // Deserialize loaded bson
                        var deserializer = new JsonSerializer();
                        RollOutManagementWhitelist =
                            deserializer.Deserialize<RollOutManagementWhitelist>(reader);
                        CleanPncs();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Stripping hyphens here lets the filtering code use plain List.Contains against a
        /// hyphen-stripped product number. A whitelist set through
        /// UnitTestOverrideRollOutManagement skips this step.
        /// </summary>
        private static void CleanPncs()
        {
            foreach (var pncGroup in RollOutManagementWhitelist.PncGroups)
            {
                pncGroup.PncList = pncGroup.PncList.Select(dirtyPnc => dirtyPnc.Replace("-", ""))
                    .ToList();
            }
        }
    }

    public static class RollOutManagementWhitelistGroupTypeExt
    {
        public static RollOutManagementWhitelistGroupType? GetMostSignificantGroupType(
            this System.Collections.Generic.IEnumerable<RollOutManagementWhitelistGroupType?>
                allGroupTypes)
        {
            // Reusing an array input avoids enumerating the sequence more than once.
            var types = allGroupTypes as RollOutManagementWhitelistGroupType?[] ??
                        allGroupTypes.ToArray();
            // Any null entry wins and yields null. Otherwise SerialNumber outranks ProductNumber,
            // which outranks DateRange. Example: DateRange and ProductNumber give ProductNumber,
            // and an empty sequence gives DateRange.
            if (types.Contains(null))
                return null;

            if (types.Contains(RollOutManagementWhitelistGroupType.SerialNumber))
                return RollOutManagementWhitelistGroupType.SerialNumber;

            if (types.Contains(RollOutManagementWhitelistGroupType.ProductNumber))
                return RollOutManagementWhitelistGroupType.ProductNumber;

            return RollOutManagementWhitelistGroupType.DateRange;
        }
    }
}
