using Robotics.DemoMower.Exceptions;
using JalveLor.Protocols.Seltedor;
using JalveLor.RalretraParser;

namespace Robotics.DemoMower.Protocol
{
    /// <summary>
    /// Answers linked (0xFD) frames. Control byte 0 carries LinkManager requests, found by request id
    /// in the default model; control byte 1 carries Robotics protocol 2 requests, found by module and
    /// command id in the linked node's model, else in the default model.
    /// </summary>
    public class LinkedMessageHandler
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private const byte LinkManagerCtrl = 0x00;
        private const byte RoboticsProtocol2RequestType = 0x00;
        // The frame length field is 16 bits, so no frame is longer.
        private const int MaxFrameSize = ushort.MaxValue;
        private readonly DemoMower _demoMower;
        private readonly RalretraModel _defaultModel;
        private readonly LinkManagerEncoder _encoder = new();

        public LinkedMessageHandler(DemoMower demoMower, RalretraModel defaultModel)
        {
            _demoMower = demoMower;
            _defaultModel = defaultModel;
        }

        /// <summary>
        /// Takes one whole frame from 0x02 to 0x03 and returns the frames of every response, one after
        /// another; a request that gets no response gives no bytes.
        /// </summary>
        public async Task<byte[]> HandleMessageAsync(byte[] message)
        {
            var hex = JalveLor.Extensions.ToHexString(message, 0, "{0:X2} ");
            Logger.Trace($"Handling: {hex}");

            // The encoder reads from the packet type on, so the start and end bytes are left out.
            var buffer = _encoder.CreateReceiveBuffer(message[1..^1], 0, message.Length - 2);
            buffer.StxOffset = -1;
            if (!_encoder.ReadHeader(ref buffer, out var linkId) || !_encoder.VerifyHeaderChecksum(ref buffer) ||
                !_encoder.ReadPayloadAndFooter(ref buffer) || !_encoder.VerifyFooter(ref buffer))
            {
                throw ThrowHelper.FatalException($"Malformed linked frame: {hex}");
            }

            var request = buffer.Ctrl == LinkManagerCtrl
                ? DecodeLinkManagerRequest(buffer)
                : await DecodeRoboticsProtocol2RequestAsync(buffer, linkId);
            if (request == null)
            {
                throw ThrowHelper.FatalException($"No RALRETRA element matches: {hex}");
            }

            request.LinkId = linkId;
            request.EncodeAsType = RalretraElementType.Request;
            _demoMower.RalretraManager.TryHandleRequest(request, out var responses);

            var bytes = new List<byte>();
            foreach (var response in responses!)
            {
                var frame = new byte[MaxFrameSize];
                var length = _encoder.Encode(response, linkId, buffer.Ctrl, frame, 0, PayloadType.RoboticsProtocol2, out _);
                bytes.AddRange(frame[..length]);
            }

            return bytes.ToArray();
        }

        private RalretraElement? DecodeLinkManagerRequest(MessageReceiveBuffer buffer)
        {
            // The payload starts after the header checksum with the request id.
            var position = buffer.PayloadOffset + 1;
            var request = _defaultModel.GetElementByRequestId(buffer.Data[position]);
            if (request != null)
            {
                _encoder.DecodeInParameters(buffer, position + 1, request);
            }

            return request;
        }

        /// <summary>
        /// Layout after the header checksum: message type, transaction id, module id (2 bytes),
        /// command id (2 bytes), payload length (2 bytes), then the in parameters; all little endian.
        /// </summary>
        private async Task<RalretraElement?> DecodeRoboticsProtocol2RequestAsync(MessageReceiveBuffer buffer, uint linkId)
        {
            var position = buffer.PayloadOffset + 1;
            if (buffer.Data[position] != RoboticsProtocol2RequestType)
            {
                throw ThrowHelper.FatalException($"Only requests can be handled, got message type {buffer.Data[position]}");
            }

            var transactionId = buffer.Data[position + 1];
            var moduleId = BitConverter.ToUInt16(buffer.Data, position + 2);
            var commandId = BitConverter.ToUInt16(buffer.Data, position + 4);

            var nodeModel = _demoMower.TryGetNodeLink(linkId, out var nodeLink)
                ? await _demoMower.GetRalretraModelAsync(nodeLink.Node.RalretraVersion)
                : null;
            var request = nodeModel?.GetElement(moduleId, commandId) ?? _defaultModel.GetElement(moduleId, commandId);
            if (request != null)
            {
                request.TransactionId = transactionId;
                _encoder.DecodeInParameters(buffer, position + 8, request);
            }

            return request;
        }
    }
}
