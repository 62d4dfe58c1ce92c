/*
 * Wraps one inner protocol in _protocol and forwards each member to whichever protocol is current
 * at call time. The constructor starts on SelteDor, so calls made before InitAsync reach the
 * legacy protocol. InitAsync sends the probe through the device, may swap in SeltedorLinked, and
 * only then initializes the current protocol. UseProtocol moves the event subscriptions with each
 * swap, so subscribers of the proxy keep receiving events without resubscribing. ILinkable members
 * reach the inner protocol only through a cast and fall back to false, 0, null or default when it
 * is not linkable.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.AlleZo;
using JalveLor.Interfaces;
using JalveLor.Linking;
using JalveLor.RalretraParser;
using NLog;

namespace JalveLor.Protocols.Seltedor
{
    /// <summary>
    /// Asks the device in the legacy protocol whether it supports the linked packet type (0xFD),
    /// then speaks SeltedorLinked if it does and the legacy SelteDor if it does not. Every call
    /// goes to the protocol chosen, and its events are passed on as this protocol's.
    /// </summary>
    public class SeltedorProxy : IAsyncProtocol, ILinkable
    {
        /// <summary>
        /// Milliseconds the probe may wait for an answer; a probe whose response reports Timeout
        /// makes InitAsync throw instead of falling back to the legacy protocol.
        /// </summary>
        private const int DetectionTimeoutMs = 1000;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Kept so that InitAsync can build SeltedorLinked on the same parser as the initial
        /// SelteDor, and so the probe can load the minimal model.
        /// </summary>
        private readonly IParser _parser;
        /// <summary>
        /// Non-null from the end of the constructor on; replaced only through UseProtocol so the
        /// event forwarding follows it.
        /// </summary>
        private IAsyncProtocol _protocol;

        public SeltedorProxy(IParser parser)
        {
            _parser = parser;
            // On this first call _protocol is still null, so UseProtocol only subscribes and has
            // nothing to unhook.
            UseProtocol(new SelteDor(parser));
        }

        public event EventHandler<ResponseOkArgs>? HandleResponse;
        public event EventHandler<ResponseNotOkArgs>? HandleResponseNotOk;
        public event EventHandler<ProtocolEventArgs>? HandleEvent;
        public event EventHandler<ProtocolLogEventArgs>? HandleLogEvent;
        public event EventHandler<Dictionary<string, object>>? HandleCustomSettings;
        public event EventHandler<string>? SendMessageRequested;

        /// <summary>
        /// The protocol in use: SelteDor until InitAsync has found a linked device.
        /// </summary>
        public IProtocol Protocol => _protocol;

        /// <summary>
        /// Null when the current protocol does not implement ILinkable, which turns every ILinkable
        /// member below into its fallback value.
        /// </summary>
        private ILinkable? Linkable => _protocol as ILinkable;

        public bool IsAsyncEnabled => _protocol.IsAsyncEnabled;

        public bool IsDiscoverable
        {
            get => Linkable?.IsDiscoverable ?? false;
            set
            {
                // When the current protocol is not linkable, the value is dropped and the getter
                // keeps returning false.
                if (Linkable != null) Linkable.IsDiscoverable = value;
            }
        }

        public int DiscoverTimeout => Linkable?.DiscoverTimeout ?? 0;
        public LinkDescriptor Root => Linkable?.Root ?? default;
        public Func<RalretraElement, NodeDescriptor> DiscoverNodeFilter => Linkable?.DiscoverNodeFilter;

        public async Task<List<string>> InitAsync(IAlleZo device, Dictionary<string, string> ralretraHeaderProtocol, CancellationToken cancel)
        {
            // A probe timeout throws out of here before any swap, so _protocol stays as it was and
            // no inner InitAsync runs.
            if (await IsLinkedSupportedAsync(device, cancel).ConfigureAwait(false))
            {
                _logger.Info("Device supports the linked packet type, using " + SeltedorLinked.ProtocolName);
                // Swapped before the inner InitAsync so initialization runs on the new protocol
                // and its events already reach the proxy's subscribers; the old SelteDor is
                // unhooked.
                UseProtocol(new SeltedorLinked(_parser));
            }
            else
            {
                _logger.Info("Device does not support the linked packet type, using " + SelteDor.ProtocolName);
            }

            // Whatever the chosen protocol returns is passed back unchanged.
            return await _protocol.InitAsync(device, ralretraHeaderProtocol, cancel).ConfigureAwait(false);
        }

        public string Name() => _protocol.Name();
        public void Reset() => _protocol.Reset();
        public string RalretraStatusMessage() => _protocol.RalretraStatusMessage();
        public byte[] RalretraElementToByteArray(RalretraElement ralretraElement, out int transactionId) => _protocol.RalretraElementToByteArray(ralretraElement, out transactionId);
        public void ByteArrayToRalretraElement(RalretraElement ralretraElement, byte[] payload) => _protocol.ByteArrayToRalretraElement(ralretraElement, payload);
        public void Add(byte[] data, RalretraElement pendingRequest) => _protocol.Add(data, pendingRequest);
        public void Add(byte[] data) => _protocol.Add(data);
        public string GetRalretraElementId(RalretraElement element) => _protocol.GetRalretraElementId(element);
        public bool DoRalretraElementMatchEvent(RalretraElement element, string eventId) => _protocol.DoRalretraElementMatchEvent(element, eventId);
        public void ElementFromTransactionId(Func<int, RalretraElement> callback) => _protocol.ElementFromTransactionId(callback);
        public void DeviceDisconnected() => _protocol.DeviceDisconnected();
        public void FirmwareUpdateWillBegin() => _protocol.FirmwareUpdateWillBegin();
        public void FirmwareUpdateDidEnd() => _protocol.FirmwareUpdateDidEnd();

        /// <summary>
        /// Without a linkable protocol Disconnect does nothing, the string members return null and
        /// DecodePayloadType returns 0.
        /// </summary>
        public void Disconnect(int linkId) => Linkable?.Disconnect(linkId);
        public string ConnectCommand(uint linkId, NodeDescriptor descriptor) => Linkable?.ConnectCommand(linkId, descriptor);
        public string SetPayloadTypeCommand() => Linkable?.SetPayloadTypeCommand();
        public int DecodePayloadType(RalretraElement element) => Linkable?.DecodePayloadType(element) ?? 0;
        public string GetNodeNameCommand(uint linkId, NodeDescriptor descriptor) => Linkable?.GetNodeNameCommand(linkId, descriptor);
        public string GetNodeName(RalretraElement element) => Linkable?.GetNodeName(element);
        public string GetVersionStringCommand(uint linkId, NodeDescriptor descriptor) => Linkable?.GetVersionStringCommand(linkId, descriptor);
        public string GetModelVersion(RalretraElement element) => Linkable?.GetModelVersion(element);
        public string GetDefaultModelVersion() => Linkable?.GetDefaultModelVersion();
        public string DiscoverCommand(INode rootNode) => Linkable?.DiscoverCommand(rootNode);

        /// <summary>
        /// The question goes out in the legacy protocol with the minimal model. No answer at all
        /// means no device is speaking on the link, which ProtocolDetectionTimeoutException tells.
        /// </summary>
        private async Task<bool> IsLinkedSupportedAsync(IAlleZo device, CancellationToken cancel)
        {
            // The probe cannot rely on a full model being loaded yet, so it uses the minimal
            // definition, which carries IsPacketTypeSupported.
            var minimal = _parser.LoadModelFromJson("Minimal", SeltedorRalretraDefinition.Minimal);
            var response = await device.SendAsync($"LinkManager.IsPacketTypeSupported(packetType:{LinkManagerEncoder.LinkedPacketType})",
                cancel, DetectionTimeoutMs, true, minimal, 0).ConfigureAwait(false);

            // Only a timeout is an error; any other failed result counts as no linked support.
            if (response.ResponseResult == ResponseResult.Timeout)
            {
                throw new ProtocolDetectionTimeoutException("No answer to LinkManager.IsPacketTypeSupported, no Seltedor device detected.");
            }

            // An Ok answer with isSupported 1 gives true; isSupported 0, a missing isSupported or
            // a result other than Ok gives false and keeps SelteDor.
            return response.ResponseResult == ResponseResult.Ok
                   && response.OutParameters.TryGetValue("isSupported", out var supported) && supported.ValueAsUInt8 != 0;
        }

        private void UseProtocol(IAsyncProtocol protocol)
        {
            // Null only during the call from the constructor.
            if (_protocol != null)
            {
                // Unhooked first so a replaced protocol no longer raises events through the proxy.
                _protocol.HandleResponse -= OnHandleResponse;
                _protocol.HandleResponseNotOk -= OnHandleResponseNotOk;
                _protocol.HandleEvent -= OnHandleEvent;
                _protocol.HandleLogEvent -= OnHandleLogEvent;
                _protocol.HandleCustomSettings -= OnHandleCustomSettings;
                _protocol.SendMessageRequested -= OnSendMessageRequested;
            }

            // Assigned before subscribing, so Protocol and the forwarded members already point at
            // the new protocol when its handlers are attached.
            _protocol = protocol;
            _protocol.HandleResponse += OnHandleResponse;
            _protocol.HandleResponseNotOk += OnHandleResponseNotOk;
            _protocol.HandleEvent += OnHandleEvent;
            _protocol.HandleLogEvent += OnHandleLogEvent;
            _protocol.HandleCustomSettings += OnHandleCustomSettings;
            _protocol.SendMessageRequested += OnSendMessageRequested;
        }

        /// <summary>
        /// Each handler re-raises with this as sender, so subscribers see the proxy rather than the
        /// inner protocol.
        /// </summary>
        private void OnHandleResponse(object? sender, ResponseOkArgs e) => HandleResponse?.Invoke(this, e);
        private void OnHandleResponseNotOk(object? sender, ResponseNotOkArgs e) => HandleResponseNotOk?.Invoke(this, e);
        private void OnHandleEvent(object? sender, ProtocolEventArgs e) => HandleEvent?.Invoke(this, e);
        private void OnHandleLogEvent(object? sender, ProtocolLogEventArgs e) => HandleLogEvent?.Invoke(this, e);
        private void OnHandleCustomSettings(object? sender, Dictionary<string, object> e) => HandleCustomSettings?.Invoke(this, e);
        private void OnSendMessageRequested(object? sender, string e) => SendMessageRequested?.Invoke(this, e);
    }
}
