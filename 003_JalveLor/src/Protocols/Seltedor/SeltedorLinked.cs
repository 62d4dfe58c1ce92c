/*
 * Adapts the Seltedor linked protocol to the device's async protocol and link interfaces. Outgoing
 * elements are encoded by LinkManagerEncoder, with the ctrl byte chosen by the element's "linked"
 * protocol key. Received bytes go into the MessageFinder; each frame it finds is decoded in
 * ParseMessage and raised as HandleResponse, HandleResponseNotOk or HandleEvent. Until InitAsync
 * stores the device and loads the minimal link model, FindNode finds no node and Root carries no
 * model. DiscoverCommand and DiscoverResponseToDescriptor share _tracebackId, so only answers to
 * the latest discover round become node descriptors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// The Seltedor protocol with a link layer: every frame is addressed to a link (node) and
    /// carries either a link manager payload (ctrl 0) or a data payload (ctrl 1). Frames are built
    /// and read by LinkManagerEncoder; partial frames are kept by the MessageFinder between reads.
    /// </summary>
    public class SeltedorLinked : IAsyncProtocol, ILinkable
    {
        public const string ProtocolName = "Seltedor Linked";
        public const string MinimalLinkModelVersion = "MinimalLinkModel";
        /// <summary>
        /// Used by DiscoverTimeout when there is no device or the device has no link host.
        /// </summary>
        private const int DefaultDiscoverTimeout = 1000;
        /// <summary>
        /// The ctrl byte picked per element by IsLinkManagerElement in RalretraElementToByteArray.
        /// </summary>
        private const byte LinkManagerCtrl = 0x00;
        private const byte DataCtrl = 0x01;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Keeps partial frames between Add calls; Reset and DeviceDisconnected drop what it holds.
        /// </summary>
        private readonly MessageFinder _messageFinder = new();
        private readonly LinkManagerEncoder _encoder;
        private readonly IParser _parser;
        private IAlleZo? _device;
        private RalretraModel? _linkModel;
        /// <summary>
        /// The latest frame including its header, stored by the MessageFoundWithHeader handler and
        /// read by ParseMessage as the raw message in its event args; ToArray copies it, so later
        /// changes to the finder's list do not alter it.
        /// </summary>
        private byte[] _rawMessageWithHeader = Array.Empty<byte>();
        /// <summary>
        /// Zero until the first DiscoverCommand, then the id of the current discover round.
        /// </summary>
        private uint _tracebackId;

        public SeltedorLinked(IParser parser)
        {
            _parser = parser;
            _encoder = new LinkManagerEncoder { Owner = this };
            _messageFinder.MessageFound += MessageFinderOnMessageFound;
            _messageFinder.MessageFoundWithHeader += (_, bytes) => _rawMessageWithHeader = bytes.ToArray();
        }

        public event EventHandler<ResponseOkArgs>? HandleResponse;
        public event EventHandler<ResponseNotOkArgs>? HandleResponseNotOk;
        public event EventHandler<ProtocolEventArgs>? HandleEvent;
        public event EventHandler<ProtocolLogEventArgs>? HandleLogEvent;
        public event EventHandler<Dictionary<string, object>>? HandleCustomSettings;
        public event EventHandler<string>? SendMessageRequested;

        /// <summary>
        /// Looks up the request sent with a transaction id, so Robotics Protocol 2 responses can be
        /// paired with it.
        /// </summary>
        public Func<int, RalretraElement>? ElementFromTransactionIdFunc { get; private set; }

        public bool IsAsyncEnabled => true;

        public bool IsDiscoverable { get; set; } = true;

        public int DiscoverTimeout => _device?.LinkHost?.DiscoverTimeout ?? DefaultDiscoverTimeout;

        /// <summary>
        /// Built anew on each read, with link id 0 and the link model, which stays null before
        /// InitAsync.
        /// </summary>
        public LinkDescriptor Root => new LinkDescriptor { TypeId = 0, Name = "Root", LinkId = 0, Model = _linkModel };

        public Func<RalretraElement, NodeDescriptor> DiscoverNodeFilter => DiscoverResponseToDescriptor;

        public string Name() => ProtocolName;

        public void Reset() => _messageFinder.Reset();

        public string RalretraStatusMessage() => "LinkManager.GetVersionString()";

        /// <summary>
        /// Makes the minimal link model active, so discovery, connect, naming and versioning can be
        /// sent before any node model is known. Nothing is sent here.
        /// </summary>
        public Task<List<string>> InitAsync(IAlleZo device, Dictionary<string, string> ralretraHeaderProtocol, CancellationToken cancel)
        {
            _device = device;
            // If loading fails, the exception is thrown before SetActiveModel, so the parser's
            // active model is left unchanged.
            _linkModel = _parser.LoadModelFromJson(MinimalLinkModelVersion, MinimalLinkModel.MinimalModel);
            if (_linkModel == null)
            {
                throw new NotSupportedException("Failed to load fixed model " + MinimalLinkModelVersion + ".");
            }

            _parser.SetActiveModel(_linkModel);
            // The empty list means initialisation has no messages to report.
            return Task.FromResult(new List<string>());
        }

        /// <summary>
        /// Link manager commands (protocol key linked=true) go with ctrl 0, everything else as data
        /// in the payload type of the node; both on the element's link.
        /// </summary>
        public byte[] RalretraElementToByteArray(RalretraElement ralretraElement, out int transactionId)
        {
            var ctrl = IsLinkManagerElement(ralretraElement) ? LinkManagerCtrl : DataCtrl;
            // With broadcast false the node is matched by Id against the element's link id; null
            // when no link host is known.
            var node = FindNode(ralretraElement.LinkId, false, 0);
            // The buffer is only an upper estimate, so the result is trimmed to the length the
            // encoder reports. Example: one int input and one ASCII output with Length 10 holding
            // "abc" gives 64 + 8 + (10 + 6 + 2) = 90 bytes.
            var buffer = new byte[EstimateFrameSize(ralretraElement)];
            var length = _encoder.Encode(ralretraElement, ralretraElement.LinkId, ctrl, buffer, 0, node, out transactionId);
            return buffer.Take(length).ToArray();
        }

        public void ByteArrayToRalretraElement(RalretraElement ralretraElement, byte[] payload)
        {
            // A NoRalretraElement has no out parameters to fill, so the payload is not decoded.
            if (ralretraElement is NoRalretraElement)
            {
                return;
            }

            var buffer = _encoder.CreateReceiveBuffer(payload, 0, payload.Length);
            // The payload arrives here without a frame around it, so all of it is payload and it
            // is flagged as having no checksum before the out parameters are decoded.
            buffer.PayloadLength = payload.Length;
            buffer.MissingChecksum = true;
            _encoder.DecodeOutParameters(buffer, 0, ralretraElement);
        }

        /// <summary>
        /// Both Add overloads only feed the finder; decoded frames come back through
        /// MessageFinderOnMessageFound.
        /// </summary>
        public void Add(byte[] data, RalretraElement pendingRequest) => _messageFinder.Add(data.ToList());

        public void Add(byte[] data) => _messageFinder.Add(data.ToList());

        public string GetRalretraElementId(RalretraElement element) => SelteDor.GetRalretraElementIdImpl(element);

        public bool DoRalretraElementMatchEvent(RalretraElement element, string eventId)
        {
            // True only when the protocol key msgType exists and equals eventId read as a number;
            // msgType 17 matches "17", while a non-numeric eventId never matches.
            return element.Protocol.TryGetIntValue("msgType", out var msgType)
                   && int.TryParse(eventId, out var id) && msgType == id;
        }

        public void ElementFromTransactionId(Func<int, RalretraElement> callback)
        {
            ElementFromTransactionIdFunc = callback;
        }

        public void DeviceDisconnected() => _messageFinder.Reset();

        public void FirmwareUpdateWillBegin()
        {
        }

        public void FirmwareUpdateDidEnd()
        {
        }

        /// <summary>
        /// The node a received frame comes from: by sender id for broadcasts, else by link id.
        /// </summary>
        public INode? GetNode(MessageReceiveBuffer buffer)
        {
            // Broadcast frames are matched by the sender id in their broadcast header against
            // StaticId; any other frame by its channel id against the node Id.
            var broadcast = buffer.PacketType == LinkManagerEncoder.BroadcastPacketType;
            return FindNode(buffer.ChannelId, broadcast, broadcast ? buffer.BroadcastHeader.SenderId : (byte)0);
        }

        #region ILinkable

        public void Disconnect(int linkId)
        {
            var command = $"LinkManager.DeleteLink(linkId:{linkId})";
            // With no device, or a command the device cannot run, nothing is sent.
            if (_device != null && _device.CanExecute(command))
            {
                // Timeout 0: the device is told, no answer is awaited.
                _device.Send(command, 0, true);
            }
        }

        public string ConnectCommand(uint linkId, NodeDescriptor descriptor)
        {
            return $"LinkManager.Connect(linkId:{linkId},nodeType:{descriptor.TypeId},name:{descriptor.Name})";
        }

        public string SetPayloadTypeCommand() => $"LinkManager.SetProtocol(protocol:{(int)PayloadType.RoboticsProtocol2})";

        public int DecodePayloadType(RalretraElement element)
        {
            // A response without a protocol out parameter counts as Robotics Protocol 1.
            return element.OutParameters.TryGetValue("protocol", out var protocol) ? protocol.ValueAsInt32 : (int)PayloadType.RoboticsProtocol1;
        }

        public string GetNodeNameCommand(uint linkId, NodeDescriptor descriptor) => "LinkManager.GetNodeName()";

        public string GetNodeName(RalretraElement element)
        {
            // Missing nodeName gives an empty string rather than an exception.
            return element.OutParameters.TryGetValue("nodeName", out var name) ? name.ValueAsString : string.Empty;
        }

        public string GetVersionStringCommand(uint linkId, NodeDescriptor descriptor) => "LinkManager.GetVersionString()";

        public string GetModelVersion(RalretraElement element)
        {
            // Missing versionString gives an empty string.
            return element.OutParameters.TryGetValue("versionString", out var version) ? version.ValueAsString : string.Empty;
        }

        public string GetDefaultModelVersion() => MinimalLinkModelVersion;

        /// <summary>
        /// Each discover round gets a new traceback id, so late answers to an earlier round are
        /// told apart by DiscoverNodeFilter.
        /// </summary>
        public string DiscoverCommand(INode rootNode)
        {
            // Next(1, int.MaxValue) yields 1 to 2147483646, so the cast to uint stays positive and
            // a new round never reuses zero.
            _tracebackId = (uint)Random.Shared.Next(1, int.MaxValue);
            return $"LinkManager.Discover(tracebackId:{_tracebackId})";
        }

        #endregion

        private NodeDescriptor DiscoverResponseToDescriptor(RalretraElement element)
        {
            // Anything that is not a discover response, including null, yields a null descriptor.
            if (element == null || element.FamilyAndCommand != "LinkManager.Discover" || element.EncodeAsType != RalretraElementType.Response)
            {
                return null;
            }

            var tracebackId = element.OutParameters["tracebackId"].ValueAsUInt32;
            // An answer whose traceback id differs from the current round is logged and dropped.
            if (tracebackId != _tracebackId)
            {
                _logger.Debug($"Discover answer for traceback id {tracebackId} ignored, expected {_tracebackId}");
                return null;
            }

            return new NodeDescriptor(element.OutParameters["nodeType"].ValueAsInt32, element.OutParameters["nodeName"].ValueAsString, this, tracebackId);
        }

        private static bool IsLinkManagerElement(RalretraElement element)
        {
            // The value "true" matches in any letter case; a missing key sends the element as
            // data.
            return element.Protocol.TryGetValue("linked", out var linked) && string.Equals(linked, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Header, footer and fixed fields take under 32 bytes; each parameter is given room for its
        /// value, strings and byte arrays for their content.
        /// </summary>
        private static int EstimateFrameSize(RalretraElement element)
        {
            // Base room for header, footer and fixed fields before each parameter adds its share.
            var size = 64;
            foreach (var argument in element.InParameters.Values.Concat(element.OutParameters.Values))
            {
                // Byte arrays add their length; strings add their declared Length (negative counts
                // as 0), two bytes per character and two more; every other type adds 8.
                size += argument.Type.SimpleType switch
                {
                    RalretraSimpleType.ByteArray => argument.ValueAsByteArray?.Length ?? 0,
                    RalretraSimpleType.Ascii or RalretraSimpleType.UCS2 => Math.Max(argument.Length, 0) + 2 * (argument.ValueAsString?.Length ?? 0) + 2,
                    _ => 8
                };
            }

            return size;
        }

        private INode? FindNode(uint linkId, bool broadcast, byte staticId)
        {
            var nodes = _device?.LinkHost?.Nodes;
            if (nodes == null)
            {
                return null;
            }

            // FirstOrDefault takes the first match, so with duplicate ids the earliest node wins.
            return broadcast ? nodes.FirstOrDefault(n => n.StaticId == staticId) : nodes.FirstOrDefault(n => n.Id == linkId);
        }

        private void MessageFinderOnMessageFound(object? sender, List<byte> bytes)
        {
            try
            {
                // Exceptions are logged here so a bad frame does not propagate into the finder
                // that raised the event.
                ParseMessage(bytes.ToArray());
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// A frame that fails its checksums or names no known element is dropped, so its request
        /// times out. A NAK refuses the request outstanding on the frame's link.
        /// </summary>
        private void ParseMessage(byte[] data)
        {
            // Taken before decoding so every event below carries the same raw frame.
            var raw = _rawMessageWithHeader;
            // Outstanding requests are known only when the device is an AlleZo.AlleZo; otherwise
            // the list is empty and a NAK finds no request to refuse.
            var outstanding = (_device as AlleZo.AlleZo)?.GetOutstandingRequests().ToList() ?? new List<RalretraElement>();
            RalretraElement element;
            uint linkId;
            LinkedSubProtocol subProtocol;
            byte staticId;
            int transactionId;
            int payloadStart;
            int payloadLength;
            RalretraElementIdentifier elementId;
            try
            {
                element = _encoder.Decode(data, 0, data.Length, out payloadStart, out payloadLength, out linkId, out elementId,
                    out subProtocol, out staticId, _parser, out transactionId, outstanding);
            }
            catch (ResponseException e)
            {
                // A NAK names its link in bytes 3 to 6 of the frame; a frame shorter than 7 bytes
                // yields link 0.
                var channelId = data.Length >= 7 ? BitConverter.ToUInt32(data, 3) : 0;
                // With several requests outstanding on the link, the first in the list is the one
                // refused.
                var request = outstanding.FirstOrDefault(r => r.LinkId == channelId);
                _logger.Warn($"{e.Message} received on link {channelId} for {request?.FamilyAndCommand ?? "no outstanding request"}");
                if (request != null)
                {
                    HandleResponseNotOk?.Invoke(this, new ResponseNotOkArgs { Element = request, RawMessage = raw, Error = e.Message, TransactionId = request.TransactionId });
                }

                return;
            }

            // Undecodable frames raise no event, so a request waiting for them runs into its
            // timeout.
            if (element == null || element is NoRalretraElement)
            {
                _logger.Warn($"Could not decode message: {Extensions.ToHexString(raw, 0, "{0:X2} ")}");
                return;
            }

            element.Received = raw;
            if (element.EncodeAsType == RalretraElementType.Response)
            {
                // The link id decoded from the frame is stored on the response element.
                element.LinkId = linkId;
                if (element.ResponseResult == ResponseResult.Ok)
                {
                    HandleResponse?.Invoke(this, new ResponseOkArgs { Element = element, RawMessage = raw, TransactionId = transactionId });
                }
                else
                {
                    HandleResponseNotOk?.Invoke(this, new ResponseNotOkArgs
                    {
                        Element = element, RawMessage = raw, TransactionId = transactionId,
                        Error = string.IsNullOrEmpty(element.Error) ? element.ResponseResult.ToString() : element.Error
                    });
                }

                return;
            }

            // A broadcast is recognised by the packet type in the first byte.
            var broadcast = data[0] == LinkManagerEncoder.BroadcastPacketType;
            // The end is clipped to the frame: start 10, length 20 in a 25 byte frame gives end 25
            // and a 15 byte payload.
            var payloadEnd = Math.Min(payloadStart + payloadLength, data.Length);
            // Any element that is not a response is raised as an event, with the node found by
            // sender id for broadcasts and by link id otherwise.
            HandleEvent?.Invoke(this, new ProtocolEventArgs
            {
                Element = element,
                IsBroadcastEvent = broadcast,
                Message = raw,
                MessageType = elementId.Value,
                Payload = payloadStart >= 0 && payloadEnd > payloadStart ? data[payloadStart..payloadEnd] : Array.Empty<byte>(),
                Node = FindNode(linkId, broadcast, staticId)
            });
        }
    }
}
