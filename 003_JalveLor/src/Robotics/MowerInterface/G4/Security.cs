/*
 * Runs the login handshake and the PIN, security code and theft-protection commands of a linked
 * mower over SendHelper. Login builds a node list and runs LoginOnNode on each node in turn. For
 * each node it asks for a challenge, has KeyManagement sign it with the user, the mapped login
 * level, the main node's serial number and the key id, and then sends the signature back. Every
 * other call goes to the main node alone. Login failures are logged and passed to OnLoginFailed
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.Cloud.KeyManagement;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// Login by signed challenge, operator PIN, PIN security code and theft protection of a linked
    /// mower. A login without a node logs in on the main node and on each motor control node.
    /// </summary>
    public class Security : NoCacheComponentBase, ISecurity
    {
        private const string InitiateAuthenticationMessage = "Authentication.InitiateAuthenticationV2(loginLevel:{0})";
        private const string ChallengeResponseMessage = "Authentication.ChallengeResponseV2(signature:{0})";
        private const string GetLoginLevelMessage = "Authentication.GetLoginLevel()";
        private const string EnterOperatorPinMessage = "Authentication.EnterOperatorPin(pin:{0})";
        private const string SetOperatorPinMessage = "Authentication.SetOperatorPin(currentPin:{0}, newPin:{1})";
        private const string BlockedTimeMessage = "Authentication.GetBlockedTime()";
        private const string SecurityCodeMessage = "SecurityCodes.GetCodeInMemory()";
        private const string SerialNumberMessage = "System.GetSerialNumber()";
        private const string TheftProtectionEnabledMessage = "TheftProtection.GetEnabled()";
        private const string DisableTheftProtectionMessage = "TheftProtection.SetEnabled(enabled:false)";
        private const string KeyIdValue = "keyId";
        private const string ChallengeValue = "challenge";
        private const string AuthenticationSuccessfulValue = "authenticationSuccessful";
        private const string LoginLevelValue = "loginLevel";
        private const string BlockedTimeValue = "blockedTime";
        private const string SecurityCodeValue = "securityCode";
        private const string SerialNumberValue = "serialNumber";
        private const string EnabledValue = "enabled";

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The motor control nodes may be null, as the charging station passes them, and a login
        /// without a node then covers only the main node.
        /// </summary>
        private readonly MowerNode _motorControlFront;
        private readonly MowerNode _motorControlRear;
        private readonly MowerNode _mainNode;

        public Security(SendHelper sendHelper, MowerNode motorControlFront, MowerNode motorControlRear, MowerNode mainNode) : base(sendHelper)
        {
            _motorControlFront = motorControlFront;
            _motorControlRear = motorControlRear;
            _mainNode = mainNode;
        }

        /// <summary>
        /// This can only be set from outside. It receives each login failure reason after that
        /// reason has been logged, and with no handler set the log is the only trace.
        /// </summary>
        public Action<string> OnLoginFailed { private get; set; }

        /// <summary>
        /// The access keys belong to the older generation; here the mower's challenge is signed by
        /// the key management service for the signed-in user.
        /// </summary>
        public async Task<bool> Login(UserProfile user, MowerAccessLevel accessLevel, uint primaryAccessKey, uint globalAccessKey,
            IMowerNode mowerNode = null)
        {
            // The main node comes first, then the front and rear nodes. Null nodes are dropped,
            // and Distinct removes a node passed in two roles so that one board is not challenged
            // twice.
            var nodes = mowerNode != null
                ? new List<IMowerNode> { mowerNode }
                : new List<IMowerNode> { _mainNode, _motorControlFront, _motorControlRear }.Where(n => n != null).Distinct().ToList();
            // The loop stops at the first refused node, so later nodes are not attempted and Login
            // returns false.
            foreach (var node in nodes)
            {
                if (!await LoginOnNode(user, accessLevel, node))
                {
                    return false;
                }
            }

            return true;
        }

        public async Task<bool> EnterOperatorPinCode(ushort pinCode)
        {
            // The PIN is formatted as a decimal number, so 0123 arrives as ushort 123 and is sent
            // as pin:123.
            var response = await SendHelper.ExecFunction(string.Format(EnterOperatorPinMessage, pinCode), _mainNode);
            return !response.Failed;
        }

        /// <summary>
        /// Only the operator level is entered with a PIN on this generation.
        /// </summary>
        public Task<bool> EnterPinCode(MowerAccessLevel accessLevel, ushort pinCode)
        {
            if (accessLevel == MowerAccessLevel.Operator)
            {
                return EnterOperatorPinCode(pinCode);
            }

            _logger.Warn($"A PIN code cannot give the {accessLevel} level");
            return Task.FromResult(false);
        }

        public async Task<bool> SetPinCode(ushort currentPinCode, ushort newPinCode)
        {
            // Both PINs are formatted into one command, current PIN first; no local check compares
            // them.
            var response = await SendHelper.ExecFunction(string.Format(SetOperatorPinMessage, currentPinCode, newPinCode), _mainNode);
            return !response.Failed;
        }

        /// <summary>
        /// A code that comes as bytes is the 256-byte kind and is given in hex; otherwise it is the
        /// 12-character kind. Null when the mower gives no code.
        /// </summary>
        public async Task<PinSecurityCodeResult> GetPinSecurityCode()
        {
            var response = await SendHelper.ExecFunction(SecurityCodeMessage, _mainNode);
            if (response.Failed || !response.TryGetValue(SecurityCodeValue, out var code))
            {
                return null;
            }

            // Convert.ToHexString gives two uppercase digits per byte, so bytes 0x0A, 0xFF become
            // 0AFF and a full 256-byte code becomes 512 characters. Any other value type is taken
            // as the response's text value.
            return code.TypedValue is byte[] bytes
                ? new PinSecurityCodeResult { Type = SecurityCodeType.Byte256, SecurityCode = Convert.ToHexString(bytes) }
                : new PinSecurityCodeResult { Type = SecurityCodeType.Character12, SecurityCode = code.Value };
        }

        public async Task<MowerAccessLevel?> GetLoginLevel()
        {
            var loginLevel = await SendHelper.Get<byte?>(GetLoginLevelMessage, LoginLevelValue, _mainNode);
            // A missing response and any level outside 1 to 3, such as 0, both give null.
            return loginLevel switch
            {
                1 => MowerAccessLevel.Operator,
                2 => MowerAccessLevel.Service,
                3 => MowerAccessLevel.AdvancedService,
                _ => null
            };
        }

        public virtual async Task<bool?> GetIsTheftProtectionEnabled()
        {
            return await SendHelper.Get<bool?>(TheftProtectionEnabledMessage, EnabledValue, _mainNode);
        }

        public async Task<bool> DisableTheftProtection()
        {
            var response = await SendHelper.ExecFunction(DisableTheftProtectionMessage, _mainNode);
            return !response.Failed;
        }

        public async Task<TimeSpan?> GetBlockedTime()
        {
            return await SendHelper.GetNullableTimeSpan(BlockedTimeMessage, BlockedTimeValue, _mainNode, true);
        }

        private async Task<bool> LoginOnNode(UserProfile user, MowerAccessLevel accessLevel, IMowerNode node)
        {
            try
            {
                var loginLevel = ToLoginLevel(accessLevel);
                // The mower counts levels from one, so the numeric value of the key management
                // level is sent plus one. An unmapped access level throws in ToLoginLevel and is
                // caught below.
                var initiate = await SendHelper.ExecFunction(string.Format(InitiateAuthenticationMessage, (int)loginLevel + 1), node);
                // A missing challenge takes the null default and ends the login before anything is
                // signed.
                var challenge = initiate.CastParameter<byte[]>(ChallengeValue, null);
                if (initiate.Failed || challenge == null)
                {
                    FireLoginFailed($"Login failed: {node.Name} gave no challenge");
                    return false;
                }

                // A missing key id falls back to 0 and is still passed to the signer.
                var keyId = initiate.CastParameter(KeyIdValue, 0);
                // The serial number always comes from the main node, even when the node being
                // logged in is a motor control board.
                var serialNumber = await SendHelper.Get<string>(SerialNumberMessage, SerialNumberValue, _mainNode);
                var signature = await KeyManagement.SignChallenge(user, Convert.ToHexString(challenge), loginLevel, serialNumber,
                    keyId, CancellationToken.None);
                var response = await SendHelper.ExecFunction(string.Format(ChallengeResponseMessage, signature), node);
                // Success needs both a response that did not fail and a true
                // authenticationSuccessful flag; a missing flag counts as false.
                if (!response.Failed && response.CastParameter(AuthenticationSuccessfulValue, false))
                {
                    return true;
                }

                FireLoginFailed($"Login failed: {node.Name} refused the signed challenge");
            }
            catch (Exception e)
            {
                // Any exception in the exchange, including one from the signing call, ends only
                // this node's login, with false.
                _logger.Error(e);
                FireLoginFailed($"Login failed: {e.Message}");
            }

            return false;
        }

        /// <summary>
        /// The mower's login levels are the key management levels counted from one.
        /// </summary>
        private static LoginLevel ToLoginLevel(MowerAccessLevel accessLevel)
        {
            return accessLevel switch
            {
                MowerAccessLevel.Operator => LoginLevel.Operator,
                MowerAccessLevel.Service => LoginLevel.Service,
                MowerAccessLevel.AdvancedService => LoginLevel.Advanced,
                _ => throw new ArgumentOutOfRangeException(nameof(accessLevel), accessLevel, "No login at this level")
            };
        }

        private void FireLoginFailed(string reason)
        {
            _logger.Warn(reason);
            OnLoginFailed?.Invoke(reason);
        }
    }
}
