/*
 * Fills a BaseBoardInfo for one node by sending a fixed series of SwInfo and HwInfo queries
 * through ISendHelper and copying one value from each reply. The public virtual entry point
 * delegates to a protected default routine, which derived providers can also call. A null node or
 * info makes it return without sending any query. An exception ends the series, keeps the fields
 * already filled, and is logged instead of rethrown.
 */
using NLog;
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G4
{
    internal class DefaultConfigProvider : IConfigProvider
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public DefaultConfigProvider(ISendHelper sendHelper)
        {
            // A null helper fails at construction rather than on the first query.
            SendHelper = sendHelper ?? throw new ArgumentNullException(nameof(sendHelper));
        }

        protected ISendHelper SendHelper { get; }

        public virtual Task PopulateBaseConfigForBoard(IMowerNode node, BaseBoardInfo info)
        {
            return PopulateBaseConfigForBoardDefaultImpl(node, info);
        }

        protected async Task PopulateBaseConfigForBoardDefaultImpl(IMowerNode node, BaseBoardInfo info)
        {
            if (node == null || info == null)
            {
                return;
            }

            try
            {
                var response = await SendHelper.GetAll("SwInfo.GetSwVersionStringAppl()", node);
                var appVersion = response.GetValueOrNull("swVersionString", true);
                // The application version string fills both SoftwareVersion and SoftwareBuildNr.
                info.SoftwareVersion = appVersion;
                info.SoftwareBuildNr = appVersion;

                response = await SendHelper.GetAll("SwInfo.GetSwVersionStringBoot()", node);
                info.BootSoftwareVersion = response.GetValueOrNull("swVersionString", true);

                response = await SendHelper.GetAll("HwInfo.GetSerialNumber()", node);
                info.SerialNumber = response.GetValueOrNull("serialNumber", true);

                response = await SendHelper.GetAll("HwInfo.GetHardwareRevision()", node);
                info.Revision = response.GetValueOrNull("hardwareRevision", true);

                response = await SendHelper.GetAll("HwInfo.GetBoardType()", node);
                info.Type = response.GetValueOrNull("boardType", true);

                response = await SendHelper.GetAll("HwInfo.GetProductionTime()", node);
                // Read with GetDateFromUnixOrDefault rather than as a string like the other
                // fields.
                info.ProductionTime = response.GetDateFromUnixOrDefault("productionTime");
                response = await SendHelper.GetAll("HwInfo.GetLandelioId()", node);
                // LandelioId is only assigned when the key is present, so an absent key leaves any
                // earlier value untouched.
                if (response.TryGetValue("landelioId", out var landelioId))
                {
                    info.LandelioId = landelioId?.Value;
                }
            }
            catch (Exception ex)
            {
                // Queries after the failing one are skipped, and the caller sees no exception.
                _logger.Error(ex);
                _logger.Error($"Could not get configuration for board {info.Id}.");
            }
        }
    }
}
