/*
 * Reads and drives the mower's firmware-over-the-air update feature through SendHelper request
 * strings. Each getter sends a named request and picks one value key out of the reply. GetState
 * and GetConnectionStatus then turn the numeric code into an enum, and GetBackendEnvironment
 * matches the reported host name against three known hosts. The command methods send their request
 * to the main node and report success as the negation of the result's Failed flag. The class keeps
 * no state besides the main node given to the constructor.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class Fota : NoCacheComponentBase, IFota
    {
        /// <summary>
        /// These are the request strings sent to the mower. GetIsAvailable and GetIsEnabled share
        /// the GetAllSettings request and read different keys from its reply.
        /// </summary>
        private const string CheckForUpdateMessage = "Fota.CheckForUpdate()";
        private const string ApplyUpdateMessage = "Fota.ApplyUpdate()";
        private const string GetAllSettingsMessage = "Fota.GetAllSettings()";
        private const string StateMessage = "Fota.GetState()";
        private const string StartTransferMessage = "Fota.StartTransfer()";
        private const string RestrictedMessage = "Fota.IsRestricted()";
        private const string ConnectionStatusMessage = "Fota.GetConnectionStatus()";
        private const string InvalidateUpdateMessage = "Fota.InvalidateUpdate()";
        private const string SetBundleNotFoundMessage = "Fota.SetBundleNotFound(bundleNotFound: {0})";
        private const string GetFotaBackendHostMessage = "Fota.GetHost()";

        /// <summary>
        /// These are the reply keys read by the getters, followed by the three host names that
        /// GetBackendEnvironment compares against.
        /// </summary>
        private const string AvailableValue = "available";
        private const string EnabledValue = "enabled";
        private const string StateValue = "state";
        private const string RestrictedValue = "isRestricted";
        private const string ConnectionStatusValue = "status";
        private const string HostNameValue = "hostName";
        private const string FotaDevelopmentEndpoint = "fota-dev.vendor.example";
        private const string FotaTestEndpoint = "fota-test.vendor.example";
        private const string FotaLiveEndpoint = "fota.vendor.example";
        
        /// <summary>
        /// Every ExecFunction command here is addressed to this node, while the getters call
        /// SendHelper.Get without naming a node.
        /// </summary>
        private readonly MowerNode _mainNode;

        public Fota(SendHelper sendHelper, MowerNode mainNode, bool cacheEnabled, TimeSpan expiresAfter)
            : base(sendHelper)
        {
            _mainNode = mainNode;
        }

        public async Task<bool?> GetIsAvailable(bool cached = true)
        {
            return await SendHelper.Get<bool?>(GetAllSettingsMessage, AvailableValue);
        }

        public async Task<bool?> GetIsEnabled(bool cached = true)
        {
            return await SendHelper.Get<bool?>(GetAllSettingsMessage, EnabledValue);
        }

        public async Task<bool?> GetIsRestricted(bool cached = true)
        {
            return await SendHelper.Get<bool?>(RestrictedMessage, RestrictedValue);
        }

        // No longer supported as an API, should be phased out
        public async Task<bool> CheckForUpdate()
        {
            var result = await SendHelper.ExecFunction(CheckForUpdateMessage, _mainNode);
            // True means only that the command did not report failure, not that an update was
            // found.
            return !result.Failed;
        }

        public async Task<bool> ApplyUpdate()
        {
            // The returned flag reflects only the command result, as in the other ExecFunction
            // wrappers in this class.
            var result = await SendHelper.ExecFunction(ApplyUpdateMessage, _mainNode);
            return !result.Failed;
        }

        public async Task<bool> InvalidateUpdate()
        {
            var result = await SendHelper.ExecFunction(InvalidateUpdateMessage, _mainNode);
            return !result.Failed;
        }

        // No longer supported as an API, should be phased out
        public async Task<bool> StartTransfer()
        {
            var result = await SendHelper.ExecFunction(StartTransferMessage, _mainNode);
            return !result.Failed;
        }

        public async Task<FotaState> GetState(bool cached = true)
        {
            // Reads the raw state code. Codes 0 to 6 map one-to-one onto FotaState, so for example
            // 4 gives SoftwareReadyForInstallation.
            var res = await SendHelper.Get<ushort?>(StateMessage, StateValue);
            if (res.HasValue)
            {
                switch (res.Value)
                {
                    case 0:
                        return FotaState.Disabled;
                    case 1:
                        return FotaState.Idle;
                    case 2:
                        return FotaState.TransferringSoftware;
                    case 3:
                        return FotaState.TransferPaused;
                    case 4:
                        return FotaState.SoftwareReadyForInstallation;
                    case 5:
                        return FotaState.InstallingSoftware;
                    case 6:
                        return FotaState.AutomaticInstallationPending;
                }
            }
            // Reached on no reply and on any code outside 0 to 6, such as 7, so an unlisted code
            // surfaces as Unknown rather than as an exception.
            return FotaState.Unknown;
        }

        public async Task<FotaConnectionStatus> GetConnectionStatus(bool cached = true)
        {
            var res = await SendHelper.Get<ushort?>(ConnectionStatusMessage, ConnectionStatusValue);
            if (res.HasValue)
            {
                switch (res.Value)
                {
                    case 0:
                        return FotaConnectionStatus.NotConnected;
                    case 1:
                        return FotaConnectionStatus.Connecting;
                    case 2:
                        return FotaConnectionStatus.Connected;
                }
            }
            // A null reply and any code above 2 both give Unknown, while 0, 1 and 2 map to
            // NotConnected, Connecting and Connected.
            return FotaConnectionStatus.Unknown;
        }

        // No longer supported as an API, should be phased out
        public async Task<bool> SetBundleNotFoundState(bool bundleNotFound)
        {
            // string.Format renders the bool as True or False, so the request reads
            // SetBundleNotFound(bundleNotFound: True).
            var result = await SendHelper.ExecFunction(
                string.Format(SetBundleNotFoundMessage, bundleNotFound),
                _mainNode);
            return !result.Failed;
        }

        public async Task<FotaBackendEnvironment> GetBackendEnvironment()
        {
            var hostName = await SendHelper.Get<string>(GetFotaBackendHostMessage, HostNameValue);
            
            // A missing host name is treated the same as an unrecognised one.
            if (hostName == null)
                return FotaBackendEnvironment.Unknown;

            // The comparisons ignore case, so a host reported in upper case still matches. Any
            // host other than the three known ones falls through to Unknown.
            if (hostName.Equals(FotaDevelopmentEndpoint, StringComparison.InvariantCultureIgnoreCase))
                return FotaBackendEnvironment.Development;
            
            if (hostName.Equals(FotaTestEndpoint, StringComparison.InvariantCultureIgnoreCase))
                return FotaBackendEnvironment.Test;

            if (hostName.Equals(FotaLiveEndpoint, StringComparison.InvariantCultureIgnoreCase))
                return FotaBackendEnvironment.Live;
            
            return FotaBackendEnvironment.Unknown;
        }
    }
}
