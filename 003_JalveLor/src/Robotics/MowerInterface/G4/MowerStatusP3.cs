/*
 * Mower status for the P3 variant, which reads charging-station presence from
 * ChargerConnected.IsConnected() on the main node instead of the base charger query.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class MowerStatusP3 : MowerStatus
    {
        private const string IsInChargingStationString = "ChargerConnected.IsConnected()";
        private const string IsInChargingStationValue = "isConnected";

        public MowerStatusP3(SendHelper sendHelper,
            MowerNode mainNode,
            MowerNode bmsNode,
            MowerNode mainInstallerNode,
            bool cacheEnabled,
            TimeSpan expiresAfter)
            : base(sendHelper, mainNode, bmsNode, mainInstallerNode)
        {
        }

        public override async Task<bool?> GetIsInChargingStation(bool cached = true)
        {
            // Returns null when the isConnected parameter cannot be read.
            return await SendHelper.GetNullableBoolean(IsInChargingStationString, IsInChargingStationValue, MainNode);
        }
    }
}
