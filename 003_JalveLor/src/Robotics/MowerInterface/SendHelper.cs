using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Linking;
using JalveLor.NativeAttributes;
using JalveLor.NativeAttributes.Models;
using JalveLor.Robotics.MowerInterface.Exceptions;
using JalveLor.Robotics.MowerInterface.G4;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics.MowerInterface
{
    /// <summary>
    /// Helper class for sending RALRETRA messages that offers the commonly used functions over RalretraMowerInterface
    /// </summary>
    public class SendHelper : ISendHelper
    {
        /// <summary>
        /// These delegates supply all sending and command checks, so this class has no transport of
        /// its own.
        /// </summary>
        private readonly Func<string, IMowerNode, int, Task<IResponse>> _internalSendFunc;
        private readonly Func<string, string, IMowerNode, bool> _commandExistsFunc;
        private readonly Func<string, IMowerNode, List<string>, bool> _canExecuteCommandFunc;
        private readonly int _defaultTimeoutMs;
        private readonly IAlleZo _alleZo;
        /// <summary>
        /// This is set only by the constructor switch or by internal code. It is null unless the
        /// device was a AlleZo or a DeviceNode.
        /// </summary>
        public NativeAttributesHandler NativeAttributesHandler { get; internal set; }

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Constructs a SendHelper
        /// </summary>
        /// <param name="sendFunc">Function to use for sending messages</param>
        /// <param name="commandExistsFunc">Function to use for checking if a command exists</param>
        /// <param name="canExecuteCommandFunc">Function to use for checking if a message can be sent</param>
        /// <param name="timeout">Timeout used when sending messages</param>
        /// <param name="alleZo"></param>
        public SendHelper(Func<string, IMowerNode, int, Task<IResponse>> sendFunc, Func<string, string, IMowerNode, bool> commandExistsFunc,
            Func<string, IMowerNode, List<string>, bool> canExecuteCommandFunc, int timeout, IAlleZo alleZo)
        {
            // The delegates are stored without null checks, so a null delegate only fails when it
            // is first invoked.
            _defaultTimeoutMs = timeout;
            _internalSendFunc = sendFunc;
            _commandExistsFunc = commandExistsFunc;
            _canExecuteCommandFunc = canExecuteCommandFunc;
            _alleZo = alleZo;

            // If the device is null or of an unrecognised type, NativeAttributesHandler stays
            // null. The file listing and both clone-file workarounds need it set.
            if (_alleZo != null)
            {
                switch (_alleZo)
                {
                    // The namespace JalveLor.AlleZo and this type have the same name, so the
                    // type is written with its full name.
                    case JalveLor.AlleZo.AlleZo alleZo1:
                        NativeAttributesHandler = alleZo1.GetNativeAttributesHandler();
                        break;
                    case DeviceNode nativeInterface:
                        NativeAttributesHandler = nativeInterface.GetNativeAttributesHandler();
                        break;
                    default:
                        _logger.Error("Unknown type of IAlleZo: " + _alleZo.GetType().Name);
                        break;
                }
            }
            else _logger.Error("alleZo was null in SendHelper constructor");
        }

        /// <summary>
        /// Converts a hexidecimal string to a byte array
        /// </summary>
        /// <param name="byteString">Single byte or series of bytes separated by space</param>
        /// <returns></returns>
        public static byte[] ConvertToByteArray(string byteString)
        {
            // Tokens are split on single spaces and each token is read as base-16, so "0A FF 10"
            // gives {10, 255, 16]. A token above FF throws OverflowException. A double space
            // produces an empty token, which throws, and a null argument throws from Split.
            return byteString.Split(' ').Select(hexByteString => Convert.ToByte(hexByteString, 16)).ToArray();
        }
        
        /// <summary>
        /// Converts a unsigned integer (represented as string) to a nullable bool type. If the uint is 0 the result is false, otherwise it is true.
        /// </summary>
        /// <param name="boolString">Unsigned int represented as string</param>
        /// <returns></returns>
        public static bool? ConvertToNullableBool(string boolString)
        {
            // This never returns null. "0" and "false" in any letter case give false, and every
            // other string gives true, including "2", "no" and "". A null argument throws from
            // Equals.
            return !boolString.Equals("0") && !boolString.ToLower().Equals("false");
        }

        /// <summary>
        /// Executes the function in context of the provided node/mower. This can be either a command, a function or an attribute.
        /// </summary>
        /// <param name="message">Content of the command to execute</param>
        /// <param name="node">(OPTIONAL) Node/mower context. By default sent to the mower or from the Application.AntennaNode</param>
        /// <param name="timeoutMs">(OPTIONAL) Timeout to wait for response. Will default to the value <see cref="_defaultTimeoutMs"/></param>
        /// <returns>Result of function as response object. Responses without status and a commad/function acknowledge will timeout</returns>
        /// <exception cref="InvalidOperationException">The message could not be sent for reasons as described in the error message</exception>
        public async Task<IResponse> ExecFunction(string message, IMowerNode node = null, int timeoutMs = 0)
        {
            // A timeoutMs of 0 means the default timeout. Any other value, including a negative
            // one, is passed through unchanged.
            return await SendWrapperFunction(message, node, timeoutMs == 0 ? _defaultTimeoutMs : timeoutMs);
        }

        /// <summary>
        /// Attempts to send a message and return the response as a Response object.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="node"></param>
        /// <param name="timeoutMs"></param>
        /// <returns></returns>
        public async Task<IResponse> SendAsync(string message, IMowerNode node = null, int? timeoutMs = null)
        {
            // Unlike ExecFunction, only null selects the default here, so an explicit 0 is passed
            // to the send function as zero.
            return await SendWrapperFunction(message, node, timeoutMs ?? _defaultTimeoutMs);
        }

        internal bool AttributeListIsNative(string family, string listName)
        {
            // GetModel throws InvalidOperationException when the device type is not recognised. A
            // list that is missing from the model gives false rather than throwing.
            var list = GetModel().AttributeLists.FirstOrDefault(x => x.Family == family && x.Name == listName);
            if (list == null)
                return false;
            // A list counts as native only when both protocol ids are non-empty; having one of
            // them is not enough.
            return !string.IsNullOrEmpty(list.Protocol.FamilyId) && !string.IsNullOrEmpty(list.Protocol.ListId);
        }

        /// <summary>
        /// Sets the current site clone file on the mower, this is a workaround until the mower firmware supports this command.
        /// </summary>
        /// <param name="fileData"></param>
        /// <returns></returns>
        internal async Task<NativeAttributeSetResult> SetCurrentSiteCloneFileWorkaroundAsync(byte[] fileData, CancellationToken cancellationToken = default)
        {
            // The family and attribute ids are set explicitly on the command, and IsValidCmd is
            // forced true. These ids must match those in GetMowerCloneFileDataWorkaroundAsync so
            // that set and get address the same attribute.
            var command = new NativeAttributes.Commands.NativeAttributesGetRawCommand(GetModel(), "SiteManager.CurrentSite", 100)
            {
                FamilyId = 5900,
                AttributeId = 100,
                IsValidCmd = true
            };

            // This uses its own fixed 3000 ms timeout instead of _defaultTimeoutMs. On failure the
            // error is logged, but the result is still returned, so callers must check Success.
            var result = await NativeAttributesHandler.InternalExecuteSetRawAsync(command, fileData, cancellationToken, 3000, false, 230);
            if (!result.Success)
            {
                _logger.Error(result.Error);
            }
            return result;
        }

        /// <summary>
        /// Gets the mower's current site clone file, this is a workaround until the mower firmware supports this command.
        /// </summary>
        /// <returns></returns>
        internal async Task<byte[]?> GetMowerCloneFileDataWorkaroundAsync()
        {
            // These ids must stay the same as in SetCurrentSiteCloneFileWorkaroundAsync.
            var command = new NativeAttributes.Commands.NativeAttributesGetRawCommand(GetModel(), "SiteManager.CurrentSite", 100)
            {
                FamilyId = 5900,
                AttributeId = 100,
                IsValidCmd = true
            };
            // CancellationToken.None means this read cannot be cancelled; only the default timeout
            // ends it.
            var result = await NativeAttributesHandler.InternalExecuteGetRawAsync(command, CancellationToken.None, _defaultTimeoutMs, true);
            if (!result.Success)
            {
                _logger.Error(result.Error);
                // A null return always means the read failed, and the reason has already been
                // logged.
                return null;
            }

            return result.Data;
        }

        /// <summary>
        /// Sends a message and returns a the response with the specified value retrieved as a string
        /// </summary>
        /// <param name="message"></param>
        /// <param name="valueName"></param>
        /// <param name="node"></param>
        /// <param name="defaultValue">Value to return if the value is not found in the data response</param>
        /// <param name="descriptiveValue">Return effective value or descriptive value, where descreptive value is a human readable string</param>
        /// <param name="timeoutMs"></param>
        /// <returns>Value as a string of the requested member. If the member is not found defaultValue is returned</returns>
        public async Task<string> GetString(string message, string valueName, IMowerNode node = null,
            string defaultValue = null, bool descriptiveValue = false, int timeoutMs = 0)
        {
            // A missing member returns defaultValue, but a member that is present with an empty
            // string is returned as the empty string. The numeric getters instead map empty to
            // null.
            var response = await SendWrapperFunction(message, node, timeoutMs == 0 ? _defaultTimeoutMs : timeoutMs);

            return response.TryGetValue(valueName, out var value) ? (descriptiveValue ? value.DescriptiveValue : value.Value) : defaultValue;
        }

        /// <summary>
        /// Sends a message and returns a the response with the specified value retrieved as a long?
        /// </summary>
        /// <param name="message"></param>
        /// <param name="valueName"></param>
        /// <param name="node"></param>
        /// <param name="descriptiveValue">Return effective value or descriptive value, where descreptive value is a human readable string</param>
        /// <param name="timeoutMs"></param>
        /// <returns>Value as a long? of the requested member. Null if the value is null or empty.</returns>
        public async Task<long?> GetNullableInt64(string message, string valueName, IMowerNode node = null,
            bool descriptiveValue = false, int timeoutMs = 0)
        {
            var response = await SendWrapperFunction(message, node, timeoutMs == 0 ? _defaultTimeoutMs : timeoutMs);
        
            if (!response.TryGetValue(valueName, out var value))
            {
                return null;
            }

            // A missing or empty value gives null. Any other text must parse as Int64 under the
            // current culture, otherwise FormatException or OverflowException reaches the caller.
            // With descriptiveValue true, the descriptive text is what gets parsed, so it must
            // also be plain numeric text.
            var val = ResolveResponseValue(value, descriptiveValue);
            return val == null ? null : (long?)Int64.Parse(val);
        }

        /// <summary>
        /// Sends a message and returns a the response with the specified value retrieved as a ulong?
        /// </summary>
        /// <param name="message"></param>
        /// <param name="valueName"></param>
        /// <param name="node"></param>
        /// <param name="descriptiveValue">Return effective value or descriptive value, where descreptive value is a human readable string</param>
        /// <param name="timeoutMs"></param>
        /// <returns>Value as a ulong? of the requested member. Null if the value is null or empty.</returns>
        public async Task<ulong?> GetNullableUInt64(string message, string valueName, IMowerNode node = null,
            bool descriptiveValue = false, int timeoutMs = 0)
        {
            var response = await SendWrapperFunction(message, node, timeoutMs == 0 ? _defaultTimeoutMs : timeoutMs);

            if (!response.TryGetValue(valueName, out var value))
            {
                return null;
            }
            var val = ResolveResponseValue(value, descriptiveValue);
            // Negative text such as "-1" throws OverflowException for the unsigned getters rather
            // than returning null.
            return val == null ? null : (ulong?)UInt64.Parse(val);
        }

        /// <summary>
        /// Sends a message and returns a the response with the specified value retrieved as a int?
        /// </summary>
        /// <param name="message"></param>
        /// <param name="valueName"></param>
        /// <param name="node"></param>
        /// <param name="descriptiveValue">Return effective value or descriptive value, where descreptive value is a human readable string</param>
        /// <param name="timeoutMs"></param>
        /// <returns>Value as a int? of the requested member. Null if the value is null or empty.</returns>
        public async Task<int?> GetNullableInt32(string message, string valueName, IMowerNode node = null,
            bool descriptiveValue = false, int timeoutMs = 0)
        {
            var response = await SendWrapperFunction(message, node, timeoutMs == 0 ? _defaultTimeoutMs : timeoutMs);

            if (!response.TryGetValue(valueName, out var value))
            {
                return null;
            }
            var val = ResolveResponseValue(value, descriptiveValue);
            return val == null ? null : (int?)Int32.Parse(val);
        }
        /// <summary>
        /// Sends a message and returns a the response with the specified value retrieved as a uint?
        /// </summary>
        /// <param name="message"></param>
        /// <param name="valueName"></param>
        /// <param name="node"></param>
        /// <param name="descriptiveValue">Return effective value or descriptive value, where descreptive value is a human readable string</param>
        /// <param name="timeoutMs"></param>
        /// <returns>Value as a uint? of the requested member. Null if the value is null or empty.</returns>
        public async Task<uint?> GetNullableUInt32(string message, string valueName, IMowerNode node = null,
            bool descriptiveValue = false, int timeoutMs = 0)
        {
            var response = await SendWrapperFunction(message, node, timeoutMs == 0 ? _defaultTimeoutMs : timeoutMs);

            if (!response.TryGetValue(valueName, out var value))
            {
                return null;
            }
            var val = ResolveResponseValue(value, descriptiveValue);
            return val == null ? null : (uint?)UInt32.Parse(val);
        }

        /// <summary>
        /// Sends a message and returns a the response with the specified value retrieved as a short?
        /// </summary>
        /// <param name="message"></param>
        /// <param name="valueName"></param>
        /// <param name="node"></param>
        /// <param name="descriptiveValue">Return effective value or descriptive value, where descreptive value is a human readable string</param>
        /// <param name="timeoutMs"></param>
        /// <returns>Value as a short? of the requested member. Null if the value is null or empty.</returns>
        public async Task<short?> GetNullableInt16(string message, string valueName, IMowerNode node = null,
            bool descriptiveValue = false, int timeoutMs = 0)
        {
            var response = await SendWrapperFunction(message, node, timeoutMs == 0 ? _defaultTimeoutMs : timeoutMs);

            if (!response.TryGetValue(valueName, out var value))
            {
                return null;
            }
            var val = ResolveResponseValue(value, descriptiveValue);
            return val == null ? null : (short?)Int16.Parse(val);
        }

        /// <summary>
        /// Sends a message and returns a the response with the specified value retrieved as a ushort?
        /// </summary>
        /// <param name="message"></param>
        /// <param name="valueName"></param>
        /// <param name="node"></param>
        /// <param name="descriptiveValue">Return effective value or descriptive value, where descreptive value is a human readable string</param>
        /// <param name="timeoutMs"></param>
        /// <returns>Value as a ushort? of the requested member. Null if the value is null or empty.</returns>
        public async Task<ushort?> GetNullableUInt16(string message, string valueName, IMowerNode node = null,
            bool descriptiveValue = false, int timeoutMs = 0)
        {
            var response = await SendWrapperFunction(message, node, timeoutMs == 0 ? _defaultTimeoutMs : timeoutMs);

            if (!response.TryGetValue(valueName, out var value))
            {
                return null;
            }
            var val = ResolveResponseValue(value, descriptiveValue);
            return val == null ? null : (ushort?)UInt16.Parse(val);
        }

        /// <summary>
        /// Sends a message and returns a the response with the specified value retrieved as a sbyte?
        /// </summary>
        /// <param name="message"></param>
        /// <param name="valueName"></param>
        /// <param name="node"></param>
        /// <param name="descriptiveValue">Return effective value or descriptive value, where descreptive value is a human readable string</param>
        /// <param name="timeoutMs"></param>
        /// <returns>Value as a sbyte? of the requested member. Null if the value is null or empty.</returns>
        public async Task<sbyte?> GetNullableInt8(string message, string valueName, IMowerNode node = null,
            bool descriptiveValue = false, int timeoutMs = 0)
        {
            var response = await SendWrapperFunction(message, node, timeoutMs == 0 ? _defaultTimeoutMs : timeoutMs);

            if (!response.TryGetValue(valueName, out var value))
            {
                return null;
            }
            var val = ResolveResponseValue(value, descriptiveValue);
            return val == null ? null : (sbyte?)SByte.Parse(val);
        }

        /// <summary>
        /// Sends a message and returns a the response with the specified value retrieved as a byte?
        /// </summary>
        /// <param name="message"></param>
        /// <param name="valueName"></param>
        /// <param name="node"></param>
        /// <param name="descriptiveValue">Return effective value or descriptive value, where descreptive value is a human readable string</param>
        /// <param name="timeoutMs"></param>
        /// <returns>Value as a byte? of the requested member. Null if the value is null or empty.</returns>
        public async Task<byte?> GetNullableUInt8(string message, string valueName, IMowerNode node = null,
            bool descriptiveValue = false, int timeoutMs = 0)
        {
            var response = await SendWrapperFunction(message, node, timeoutMs == 0 ? _defaultTimeoutMs : timeoutMs);

            if (!response.TryGetValue(valueName, out var value))
            {
                return null;
            }

            var val = ResolveResponseValue(value, descriptiveValue);
            // Out-of-range text throws OverflowException, for example "300" for a byte or "-129"
            // for an sbyte.
            return val == null ? null : (byte?)Byte.Parse(val);
        }

        /// <summary>
        /// Sends a message and returns a the response with the specified value retrieved as a double?
        /// </summary>
        /// <param name="message"></param>
        /// <param name="valueName"></param>
        /// <param name="node"></param>
        /// <param name="descriptiveValue">Return effective value or descriptive value, where descreptive value is a human readable string</param>
        /// <param name="timeoutMs"></param>
        /// <returns>Value as a double? of the requested member. Null if the value is null or empty.</returns>
        public async Task<double?> GetNullableDouble(string message, string valueName, IMowerNode node = null,
            bool descriptiveValue = false, int timeoutMs = 0)
        {
            var response = await SendWrapperFunction(message, node, timeoutMs == 0 ? _defaultTimeoutMs : timeoutMs);

            if (!response.TryGetValue(valueName, out var value))
            {
                return null;
            }

            var val = ResolveResponseValue(value, descriptiveValue);
            // Double.Parse uses the invariant culture and allows group separators, so "1.5" is
            // read as 1.5 whatever the current culture is.
            return val == null ? null : (double?)Double.Parse(val, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Sends a message and returns a the response with the specified value retrieved as a float?
        /// </summary>
        /// <param name="message"></param>
        /// <param name="valueName"></param>
        /// <param name="node"></param>
        /// <param name="descriptiveValue">Return effective value or descriptive value, where descreptive value is a human readable string</param>
        /// <param name="timeoutMs"></param>
        /// <returns>Value as a float? of the requested member. Null if the value is null or empty.</returns>
        public async Task<float?> GetNullableSingle(string message, string valueName, IMowerNode node = null,
            bool descriptiveValue = false, int timeoutMs = 0)
        {
            var response = await SendWrapperFunction(message, node, timeoutMs == 0 ? _defaultTimeoutMs : timeoutMs);

            if (!response.TryGetValue(valueName, out var value))
            {
                return null;
            }

            var val = ResolveResponseValue(value, descriptiveValue);
            return val == null ? null : (float?)Single.Parse(val, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sends a message and returns a the response with the specified value retrieved as a decimal?
        /// </summary>
        /// <param name="message"></param>
        /// <param name="valueName"></param>
        /// <param name="node"></param>
        /// <param name="descriptiveValue">Return effective value or descriptive value, where descreptive value is a human readable string</param>
        /// <param name="timeoutMs"></param>
        /// <returns>Value as a decimal? of the requested member. Null if the value is null or empty.</returns>
        public async Task<decimal?> GetNullableDecimal(string message, string valueName, IMowerNode node = null,
            bool descriptiveValue = false, int timeoutMs = 0)
        {
            var response = await SendWrapperFunction(message, node, timeoutMs == 0 ? _defaultTimeoutMs : timeoutMs);

            if (!response.TryGetValue(valueName, out var value))
            {
                return null;
            }

            var val = ResolveResponseValue(value, descriptiveValue);
            // Decimal.Parse uses the invariant culture in the same way as the double and float
            // getters.
            return val == null ? null : (decimal?)Decimal.Parse(val, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sends a message and returns a the response with the specified value retrieved as a bool?
        /// </summary>
        /// <param name="message"></param>
        /// <param name="valueName"></param>
        /// <param name="node"></param>
        /// <param name="descriptiveValue">Return effective value or descriptive value, where descreptive value is a human readable string</param>
        /// <param name="timeoutMs"></param>
        /// <returns>Value as a bool? of the requested member. Null if the value is null or empty.</returns>
        public async Task<bool?> GetNullableBoolean(string message, string valueName, IMowerNode node = null,
            bool descriptiveValue = false, int timeoutMs = 0)
        {
            var response = await SendWrapperFunction(message, node, timeoutMs == 0 ?  _defaultTimeoutMs : timeoutMs);

            if (!response.TryGetValue(valueName, out var value)) return null;
            
            var val = ResolveResponseValue(value, descriptiveValue);
            // ResolveResponseValue has already turned empty into null, so only non-empty text
            // reaches ConvertToNullableBool.
            return val == null ? null : ConvertToNullableBool(val);
        }

        /// <summary>
        /// Sends a message and returns a the response with the specified value retrieved as a DateTime?
        /// </summary>
        /// <param name="message"></param>
        /// <param name="valueName"></param>
        /// <param name="node"></param>
        /// <param name="descriptiveValue">Return effective value or descriptive value, where descreptive value is a human readable string</param>
        /// <param name="timeoutMs"></param>
        /// <returns>Value as a DateTime? of the requested member. Null if the value is null or empty.</returns>
        public async Task<DateTime?> GetNullableDateTime(string message, string valueName, IMowerNode node = null,
            bool descriptiveValue = false, int timeoutMs = 0)
        {
            var res = await SendWrapperFunction(message, node, timeoutMs == 0 ? _defaultTimeoutMs : timeoutMs);

            if (!res.TryGetValue(valueName, out var value))
            {
                return null;
            }

            // Only FormatException is caught, so unreadable text gives null here. The numeric
            // getters let their parse errors propagate.
            try
            {
                var val = ResolveResponseValue(value, descriptiveValue);
                return val == null ? null : (DateTime?)DateTime.Parse(val);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends a message and returns a the response with the specified value retrieved as a TimeSpan?
        /// </summary>
        /// <param name="message"></param>
        /// <param name="valueName"></param>
        /// <param name="node"></param>
        /// <param name="descriptiveValue">Return effective value or descriptive value, where descreptive value is a human readable string</param>
        /// <param name="timeoutMs"></param>
        /// <returns>Value as a TimeSpan? of the requested member. Null if the value is null or empty.</returns>
        public async Task<TimeSpan?> GetNullableTimeSpan(string message, string valueName, IMowerNode node = null,
            bool descriptiveValue = false, int timeoutMs = 0)
        {
            var response = await SendWrapperFunction(message, node, timeoutMs == 0 ? _defaultTimeoutMs : timeoutMs);

            if (!response.TryGetValue(valueName, out var value))
            {
                return null;
            }

            // Only FormatException becomes null. TimeSpan.Parse throws OverflowException for
            // out-of-range parts such as "25:00", and that still propagates to the caller.
            try
            {
                var val = ResolveResponseValue(value, descriptiveValue);
                return val == null ? null : (TimeSpan?)TimeSpan.Parse(val);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends a message and returns a the response with the specified value retrieved as a Version
        /// </summary>
        /// <param name="message"></param>
        /// <param name="valueName"></param>
        /// <param name="node"></param>
        /// <param name="descriptiveValue">Return effective value or descriptive value, where descreptive value is a human readable string</param>
        /// <param name="timeoutMs"></param>
        /// <returns>Value as a Version? of the requested member. Null if the value is null or empty.</returns>
        public async Task<Version> GetVersion(string message, string valueName, IMowerNode node = null, bool descriptiveValue = false, int timeoutMs = 0)
        {
            var response = await SendWrapperFunction(message, node, timeoutMs == 0 ? _defaultTimeoutMs : timeoutMs);
            if (!response.TryGetValue(valueName, out var value))
            {
                return null;
            }

            var strValue = ResolveResponseValue(value, descriptiveValue);
            // new Version("0") throws ArgumentException because Version needs at least major and
            // minor, so a bare "0" is mapped to 0.0. Any other single-part string such as "5"
            // still throws, while "1.2.3" gives 1.2.3.
            return strValue == null ? null : strValue.Equals("0") ? new Version(0,0) : new Version(strValue);
        }

        /// <summary>
        /// Sends a message and returns a the response with the data retrieved as a byte array
        /// </summary>
        /// <param name="message"></param>
        /// <param name="valueName"></param>
        /// <param name="node"></param>
        /// <param name="descriptiveValue">Not used</param>
        /// <param name="timeoutMs"></param>
        /// <returns>Value as a byte array of the requested member.</returns>
        [Obsolete("Use Get<byte[]> instead")]
        public async Task<byte[]> GetByteArray(string message, string valueName, IMowerNode node = null, bool descriptiveValue = false, int timeoutMs = 0)
        {
            // descriptiveValue is not forwarded. timeoutMs is forwarded as given, so the meaning
            // of 0 depends on the extension method.
            return await SendHelperExtensions.Get<byte[]>(this, message, valueName, node, null, timeoutMs);
        }

        /// <summary>
        /// Gets a list of files on the mower, optionally only those whose path starts with the given filter.
        /// </summary>
        /// <returns>
        /// FileListResult containing Success and the list of files, or an error message on failure
        /// </returns>
        public async Task<FileListResult> GetFileList(CancellationToken cancel, string filter = null, IProgress<int> progress = null)
        {
            try
            {
                // The whole listing is fetched before the filter is applied, so a narrow filter
                // does not shorten the transfer. Progress is reported through the handler.
                var structAttribute = await NativeAttributesHandler.GetAsync("FileSystem/FileListing", cancel, _defaultTimeoutMs, true, true, true, progress);

                if (structAttribute.Success)
                {
                    return new FileListResult()
                    {
                        Success = true,
                        Files = structAttribute.Items.Select(item => new FileSystemItem()
                        {
                            Type = (FileSystemItemType)item.Parameters["type"].ValueAsInt32,
                            Path = item.Parameters["path"].ValueAsString,
                            Size = item.Parameters["size"].ValueAsUInt32,
                        }).Where(fsi => string.IsNullOrEmpty(filter) || fsi.Path.StartsWith(filter)).ToList()
                    };
                }
            }
            catch (Exception e)
            {
                // Both lines are logged so the exception and its stack trace appear alongside the
                // summary line.
                _logger.Error("Failed to get file list");
                _logger.Error(e);
                return new FileListResult()
                {
                    Success = false,
                    ErrorMessage = "Could not get file list: " + e.Message
                };
            }

            // This point is reached only when the handler reported failure without throwing. The
            // message is generic because the handler's error text is not copied into it.
            return new FileListResult()
            {
                Success = false,
                ErrorMessage = "Could not get file list"
            };
        }

        /// <summary>
        /// Checks if a specified command is executable with the provided ralretraCommand.
        /// </summary>
        /// <param name="ralretraCommand">Command string for which to check</param>
        /// <param name="mowerNode">(Optional) MowerNode where this command is valid</param>
        /// <param name="outParameters">(Optional) List to store output parameters</param>
        /// <returns>
        /// false if the command contains a non-optional parameter that was not provided, or if the command name doesn't exist for the provided node
        /// true if the command has optional parameters that were not provided but is otherwise valid
        /// </returns>
        public bool CanExecuteCommand(string ralretraCommand, IMowerNode mowerNode = null,
            List<string> outParameters = null)
        {
            // Arguments go to the injected check as they are, so a null node or a null output list
            // is left for that function to handle.
            return _canExecuteCommandFunc.Invoke(ralretraCommand, mowerNode, outParameters);
        }
        /// <summary>
        /// Checks if a specified command exists in the given family.
        /// </summary>
        /// <param name="family">Family name</param>
        /// <param name="command">Command name</param>
        /// <param name="mowerNode">(Optional) MowerNode where this command is valid</param>
        /// <returns>
        /// true if the command exists for the provided node, otherwise false
        /// </returns>
        public bool CommandExists(string family, string command, IMowerNode mowerNode = null)
        {
            // Null node handling is left to the injected check.
            return _commandExistsFunc.Invoke(family, command, mowerNode);
        }

        /// <summary>
        /// Determines if an attribute/command/function exists.
        /// </summary>
        /// <param name="attribute">Name of the attribute/command/function.</param>
        /// <param name="nodeName">Name of the node the attribute are connected to.</param>
        /// <returns>Value as a boolean</returns>
        /// <exception cref="MissingNodeException">The node <paramref name="nodeName"/> is not found.</exception>
        internal bool HasAttribute(string attribute, string nodeName)
        {
            // Matching is by exact name, and the first node with that name wins. An unknown name
            // throws MissingNodeException, unlike GetNodeVersion, which returns null.
            var node = _alleZo.LinkHost.Nodes.FirstOrDefault(n => n.Name == nodeName);
            if (node != null)
            {
                return node.Model.HasAttribute(attribute);
            }

            throw new MissingNodeException($"Node {nodeName} not found.");
        }   
        
        /// <summary>
        /// Gets the FW version of the specified node in the mower structure. The specified node can be the mower itself
        /// in which case M-1 or M-2 depending on mower generation should be provided as argument to the name.
        /// </summary>
        /// <param name="nodeName">Node from which to get the FW version. Eg. "M-1" or valid node name</param>
        /// <returns></returns>
        public string GetNodeVersion(string nodeName)
        {
            // This looks up nodes the same way as HasAttribute, but a missing node is reported as
            // null with a warning instead of an exception.
            var node = _alleZo.LinkHost.Nodes.FirstOrDefault(n => n.Name == nodeName);
            if (node != null)
            {
                return node.Model.Version;
            }

            _logger.Warn($"Node not found when getting node version");
            return null;
        }

        /// <summary>
        /// Null and empty are treated alike here, and every typed getter depends on this to return
        /// null instead of trying to parse "".
        /// </summary>
        private static string? ResolveResponseValue(IResponseValue value, bool descriptiveValue)
        {
            string resolvedString = descriptiveValue ? value.DescriptiveValue : value.Value;
            return string.IsNullOrEmpty(resolvedString) ? null : resolvedString;
        }

        private RalretraModel GetModel()
        {
            // A null device also reaches the discard arm, because type patterns never match null.
            // Both a null device and an unknown device therefore throw InvalidOperationException.
            return _alleZo switch
            {
                AlleZo.AlleZo alleZo => alleZo.Parser.LoadedModel,
                DeviceNode nativeInterface => nativeInterface.Model,
                _ => throw new InvalidOperationException("AlleZo is not of type AlleZo.AlleZo or DeviceNode")
            };
        }

        /// <summary>
        /// All send paths go through here. A null node is passed as is, and the send function
        /// decides where the message goes.
        /// </summary>
        private Task<IResponse> SendWrapperFunction(string message, IMowerNode node, int timeout = 300)
        {
            return _internalSendFunc(message, node, timeout);
        }
    }
}
