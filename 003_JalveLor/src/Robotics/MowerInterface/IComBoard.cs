/*
 * Controls a mower communication board: reads signal quality, connection status, SIM type and
 * network access settings, toggles the Seltedor connect feature, and runs PIN-guarded factory
 * reset and APN changes. Readiness comes from IComponentReady, while ComponentInfo supplies board
 * versions and serial numbers.
 */
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface
{
    public interface IComBoard : IComponentReady, ISmartComponent
    {
        /// <summary>
        /// Information component that allows access to communication-board-related versions and serial numbers
        /// </summary>
        public IComponentInfo ComponentInfo { get; }

        /// <summary>
        /// Takes a ushort PIN, as do SetApnName and SetSeltedorConnectEnabled; SetSimCardType takes
        /// none.
        /// </summary>
        public Task<bool> FactoryReset(ushort pinCode);

        public Task<byte?> GetSignalQuality(bool cached = true);

        public Task<ComBoardRelativeSignalQuality> GetRelativeSignalQuality(bool cached = true);

        public Task<byte?> GetComBoardBitResult(bool cached = true);

        public Task<ComBoardStatus> GetConnectionStatus(bool cached = true);

        public Task<bool> SetSimCardType(SimCardType cardType);

        public Task<SimCardType> GetSimCardType(bool cached = true);

        public Task<string> GetGsmOperatorName(bool cached = true);

        public Task<string> GetApnName(bool cached = true);
        public Task<string> GetUserName(bool cached = true);
        public Task<bool> GetComBoardReady(bool cached = true);
        /// <summary>
        /// Used for observability
        /// </summary>
        /// <param name="cached"></param>
        /// <returns></returns>
        public Task<string> GetPassword(bool cached = true);

        /// <summary>
        /// Unlike most getters here, GetAmcRegion, CheckUpsideDown and GetSeltedorConnectEnabled
        /// take no cached flag.
        /// </summary>
        public Task<AmcRegion> GetAmcRegion();

        /// <summary>
        /// Writes APN name, user name and password in one call, whereas each is read back through
        /// its own getter.
        /// </summary>
        public Task<bool> SetApnName(ushort pinCode, string apn, string userName, string password);

        public Task<bool?> CheckUpsideDown();

        public Task<bool?> GetSeltedorConnectEnabled();

        public Task<bool> SetSeltedorConnectEnabled(bool enabled, ushort pinCode);
    }
}
