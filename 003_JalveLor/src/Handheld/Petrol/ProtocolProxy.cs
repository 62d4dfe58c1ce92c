/*
 * Implements the IProtocol contract for the Handheld Petrol device. Bytes received for a pending
 * request go to a boot or service message finder, chosen by the request's family. When a finder
 * raises OnResponse, the reply is decoded into the request and HandleResponse or
 * HandleResponseNotOk is raised. Boot elements are encoded directly. Other elements wait briefly
 * and, when tagged "break", first set 19200 baud and toggle a break through HandleCustomSettings.
 * KeepAliveCommand is shared state: InitAsync sets it to the first connect command that succeeds,
 * and a break-tagged General.Connect reply switches it according to its status.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Handheld.Petrol.Service;
using JalveLor.Interfaces;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Handheld.Petrol
{
    public class ProtocolProxy : IProtocol
    {
        private readonly MessageFinder _serviceMessageFinder;
        private readonly Boot.MessageFinder _bootMessageFinder;
        private readonly IParser _parser;
        private readonly ILogger _log;
        public const string ProtocolName = "Handheld Petrol";
        /// <summary>
        /// InitAsync tries these in array order and keeps the first that answers Ok.
        /// </summary>
        public string[] ConnectCommand = new string[] {"General.Connect(cmd:140, unitid: 5)",
                                                       "General.Connect(cmd:140, unitid: 27)",
                                                       "General.Connect(cmd:140, unitid: 11)",
                                                       "General.Connect(cmd:140, unitid: 12)",
                                                       "General.Connect(cmd:140, unitid: 14)"
        };

        /// <summary>
        /// Per-instance keep-alive command returned by RalretraStatusMessage; it starts as the
        /// default and is replaced during connect.
        /// </summary>
        public string KeepAliveCommand = KeepAliveCommandDefault;
        /// <summary>
        /// These static strings are public and mutable, so changing them affects every instance
        /// that reads them afterwards.
        /// </summary>
        public static string KeepAliveCommandDefault = "General.Connect(cmd:140, unitid: 0xffff)";
        public static string KeepAliveCommandBootMode = "Boot.Read_BootloaderVersion()";
        public static string KeepAliveCommandApplMode = "General.Read_BootloaderVersion()";

        /// <summary>
        /// The parser is optional; without it InitAsync sends connect commands with a null model.
        /// Both finders are subscribed here, so replies can be handled from the first Add.
        /// </summary>
        public ProtocolProxy(ILogger log, IParser parser = null)
        {
            _log = log;
            _parser = parser;
            _bootMessageFinder = new Boot.MessageFinder(log);
            _bootMessageFinder.OnResponse += OnBootMessageFound;

            _serviceMessageFinder = new MessageFinder(log);
            _serviceMessageFinder.OnResponse += OnServiceMessageFound;
        }

        private void OnBootMessageFound(object sender, Boot.RequestResponse e)
        {
            var response = e.Response;
            var request = e.Request;

            try
            {
                // Decode fills the request's output parameters. Any exception from decoding is
                // reported as a not-ok response carrying the exception message instead of
                // propagating into the finder.
                response.Decode(request);
                FireResponseOk(request, response.RawMessage.ToArray());
            }
            catch (Exception ex)
            {
                FireResponseNotOk(ex.Message, request);
            }
        }

        private static bool IsBootCommand(RalretraElement element)
        {
            // The comparison ignores case, so "Boot" and "BOOT" both route to the boot finder.
            return element.Family.ToLower() == "boot";
        }

        /// <summary>
        /// Data with no pending request is logged as hex and dropped, since neither finder could
        /// pair it with a request.
        /// </summary>
        public virtual void Add(byte[] data, RalretraElement pendingRequest)
        {
            if (pendingRequest != null)
            {
                if (IsBootCommand(pendingRequest))
                {
                    _bootMessageFinder.Add(data, pendingRequest);
                    return;
                }

                _serviceMessageFinder.Add(data, pendingRequest);
            }
            else
            {
                _log?.Warn("Bytes received but no pending request. Data: " + BitConverter.ToString(data));
            }
        }

        public virtual string Name()
        {
            return ProtocolName;
        }

        public virtual byte[] RalretraElementToByteArray(RalretraElement ralretraElement, out int transactionId)
        {
            // Transaction ids are not used by this protocol, so the value is always 0.
            transactionId = 0;
            if (IsBootCommand(ralretraElement))
            {
                return Boot.Message.Encode(ralretraElement);
            }

            // Blocks the calling thread for about 2 ms before every non-boot command.
            Task.Delay(2).Wait();
            if (ralretraElement.Tags.Contains("break"))
            {
                // The break sequence runs to completion before encoding: the baud rate is set to
                // 19200, break is turned on for about 10 ms, then turned off for about 10 ms.
                Task.Run(async () =>
                {
                    SetBaudRate(19200);
                    await SetBreakState(true, CancellationToken.None);
                    await SetBreakState(false, CancellationToken.None);
                }).Wait();
            }

            return Service.Message.Encode(ralretraElement);
        }

        private void OnServiceMessageFound(object sender, RequestResponse e)
        {
            var response = e.Response;
            var request = e.Request;
            var startType = e.Response.Type;
            // ACK and BEL both count as success; every other start type is turned into an error
            // text.
            switch (startType)
            {
                case StartType.ACK:
                case StartType.BEL:
                    OnMessageOk(response, request);
                    break;
                default:
                    OnMessageNotOk(startType, request);
                    break;
            }
        }

        private void OnMessageOk(Message response, RalretraElement request)
        {
            try
            {
                response.Decode(request);
                FireResponseOk(request, response.RawMessage.ToArray());
            }
            catch (Exception ex)
            {
                FireResponseNotOk(ex.Message, request);
            }
        }

        private void OnMessageNotOk(StartType type, RalretraElement request)
        {
            string message;
            switch (type)
            {
                case StartType.NACK:
                    message = "Message failed due to either; protocol timeout, incorrect end of protocol message, checksum error or message not a valid command.";
                    break;
                case StartType.CAN:
                    message = "Incorrect start of message (not STX).";
                    break;
                case StartType.ENQ:
                    message = "Parameters not allowed for the command or error when executing the command.";
                    break;
                default:
                    message = "Unknown error.";
                    break;
            }

            FireResponseNotOk(message, request);
        }

        protected void FireResponseOk(RalretraElement element, byte[] rawMessage)
        {
            // Only a break-tagged General.Connect changes the keep-alive command. Status 3 selects
            // the boot-mode read, any other status selects the application-mode read, and a
            // missing status leaves it unchanged. This runs before subscribers are notified, so
            // they already see the new value.
            if (element.FamilyAndCommand == "General.Connect" && element.Tags.Contains("break"))
            {
                if (element.OutParameters.ContainsKey("status") && element.OutParameters.TryGetValue("status", out var status))
                {
                    if (status.ValueAsUInt8 == 3)
                        KeepAliveCommand = KeepAliveCommandBootMode;
                    else
                        KeepAliveCommand = KeepAliveCommandApplMode;
                }
            }

            try
            {
                HandleResponse?.Invoke(this, new ResponseOkArgs()
                {
                    Element = element,
                    RawMessage = rawMessage
                });
            }
            catch (Exception e)
            {
                // Subscriber exceptions are logged and swallowed so they do not reach the message
                // finder that raised the response.
                _log?.Error(e);
            }
        }

        protected void FireResponseNotOk(string error, RalretraElement element)
        {
            try
            {
                HandleResponseNotOk?.Invoke(this, new ResponseNotOkArgs
                {
                    Error = error,
                    Element = element
                });
            }
            catch (Exception e)
            {
                _log?.Error(e);
            }
        }

        public event EventHandler<ResponseOkArgs> HandleResponse;
        public event EventHandler<ResponseNotOkArgs> HandleResponseNotOk;
        public event EventHandler<ProtocolEventArgs> HandleEvent;
        public event EventHandler<ProtocolLogEventArgs> HandleLogEvent;
        public event EventHandler<Dictionary<string, object>> HandleCustomSettings;
        public event EventHandler<string> SendMessageRequested;

        public void ByteArrayToRalretraElement(RalretraElement ralretraElement, byte[] payload)
        {
            // Throws on every call; replies are decoded through the finders' Decode instead.
            throw new NotImplementedException();
        }

        public void DeviceDisconnected()
        {
            Reset();
        }

        public bool DoRalretraElementMatchEvent(RalretraElement element, string eventId)
        {
            return false;
        }

        public void ElementFromTransactionId(Func<int, RalretraElement> callback)
        {
        }

        public void FirmwareUpdateDidEnd()
        {
        }

        public void FirmwareUpdateWillBegin()
        {
        }

        public virtual async Task<List<string>> InitAsync(IAlleZo device, Dictionary<string, string> ralretraHeaderProtocol,
            CancellationToken cancel)
        {
            bool connected_status = false;
            // The baud rate is set before any connect attempt, so the first command goes out at
            // 19200.
            SetBaudRate(19200);
            var model = _parser?.LoadModelFromJson("Default", DefaultMethods.Default);
            foreach (var cmd in ConnectCommand)
            {
                if ((await device.SendAsync(cmd, cancel, model: model)).ResponseResult == Enums.ResponseOrError.Ok)
                {
                    KeepAliveCommand = cmd;
                    connected_status = true;
                    break;
                }
            }
            
            // If no unit id answers Ok, initialization fails with a generic exception.
            if (!connected_status)
                throw new Exception("Connect command failed, see log for details.");

            // No extra initialization commands are returned.
            return new List<string>();
        }

        private async Task SetBreakState(bool enabled, CancellationToken cancel)
        {
            var dict = new Dictionary<string, object>()
            {
                ["BreakState"] = enabled
            };
            // Cancelling the token makes the delay throw, which is caught and logged like a
            // subscriber failure.
            try
            {
                HandleCustomSettings?.Invoke(this, dict);
                await Task.Delay(10, cancel);
            }
            catch (Exception e)
            {
                _log?.Error(e);
            }
        }

        /// <summary>
        /// Raised synchronously with a single "BaudRate" entry; the change takes effect only if a
        /// HandleCustomSettings subscriber applies it.
        /// </summary>
        protected void SetBaudRate(int baudRate)
        {
            var dict = new Dictionary<string, object>()
            {
                ["BaudRate"] = baudRate
            };
            try
            {
                HandleCustomSettings?.Invoke(this, dict);
            }
            catch (Exception e)
            {
                _log?.Error(e);
            }
        }

        public void Reset()
        {
            // Clears buffered state in the service message finder.
            _serviceMessageFinder.Clear();
        }

        public virtual string RalretraStatusMessage()
        {
            // Returns the keep-alive command chosen by InitAsync or by the last break-tagged
            // connect reply.
            return KeepAliveCommand;
        }
    }
}
