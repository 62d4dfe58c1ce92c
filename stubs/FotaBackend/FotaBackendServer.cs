// Stands in for the FOTA backend that the demo mower's FotaBehavior connects to. It speaks the backend's side of
// 002's Protocol/FotaBackendRalretraDefinition.cs on loopback, over TLS when given a certificate: it answers LinkManager.CreateLink and
// SetProtocol, hands out a random 32-byte challenge on BackendRegistration.RegisterWithSerial and accepts
// BackendRegistration.ChallengeResponse only when it is the challenge signed (RSA, SHA-256, PKCS#1) with the private
// key that belongs to the public key it was given. After registration the connection stays open, and requests the
// backend sends (SendAsync) are answered by the mower.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using JalveLor.Protocols.Seltedor;

namespace FotaBackend;

public sealed class FotaBackendServer : IDisposable
{
    private const byte LinkManagerCtrl = 0x00;
    private const byte CreateLinkRequestId = 0, CreateLinkResponseId = 1;
    private const byte SetProtocolRequestId = 8, SetProtocolResponseId = 9;
    private const int BackendRegistrationMsgType = 4098;
    private const byte RegisterWithSerial = 0, ChallengeResponse = 1;
    private const int ChallengeLength = 32, SignatureLength = 256;

    private readonly X509Certificate2? _certificate;
    private readonly RSA _mowerPublicKey;
    private readonly TcpListener _listener;
    private readonly LinkManagerEncoder _encoder = new();
    private readonly CancellationTokenSource _cancel = new();
    private readonly TaskCompletionSource<(uint SerialNumber, bool Accepted)> _registration = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly BlockingCollection<byte[]> _replies = new();
    private Stream? _stream;
    private byte[] _challenge = [];
    private uint _serialNumber;

    /// <summary>Without a certificate the backend talks plain TCP, for a mower whose FotaBehavior has SSL turned off.</summary>
    public FotaBackendServer(X509Certificate2? certificate, RSA mowerPublicKey, int port = 0)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _certificate = certificate;
        _mowerPublicKey = mowerPublicKey;
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <summary>The serial number the mower registered with and whether its signed challenge was accepted.</summary>
    public Task<(uint SerialNumber, bool Accepted)> Registration => _registration.Task;

    /// <summary>A key pair for the mower and a certificate for "localhost" that the backend serves TLS with.</summary>
    public static (RSA MowerKey, X509Certificate2 Certificate) CreateTestCredentials()
    {
        var mowerKey = RSA.Create(2048);
        using var certificateKey = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", certificateKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(7));
        // Exported and read back so the private key can be used by SslStream on every platform.
        return (mowerKey, X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null));
    }

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    /// <summary>Sends a linked frame to the mower and returns the payload of its first answer.</summary>
    public async Task<byte[]> SendAsync(uint linkId, byte ctrl, byte[] payload, int timeoutMs = 5000)
    {
        await _stream!.WriteAsync(Frame(linkId, ctrl, payload));
        if (!_replies.TryTake(out var reply, timeoutMs))
        {
            throw new TimeoutException("The mower did not answer");
        }

        return reply;
    }

    public void Dispose()
    {
        _cancel.Cancel();
        _listener.Stop();
        _stream?.Dispose();
    }

    private async Task ServeAsync()
    {
        try
        {
            using var client = await _listener.AcceptTcpClientAsync(_cancel.Token);
            _stream = client.GetStream();
            if (_certificate != null)
            {
                var sslStream = new SslStream(_stream);
                await sslStream.AuthenticateAsServerAsync(_certificate);
                _stream = sslStream;
            }
            var finder = new MessageFinder();
            var frames = new Queue<byte[]>();
            finder.MessageFoundWithHeader += (_, frame) => frames.Enqueue(frame.ToArray());
            var buffer = new byte[4096];
            int read;
            while ((read = await _stream.ReadAsync(buffer, _cancel.Token)) > 0)
            {
                finder.Add(buffer[..read].ToList());
                while (frames.TryDequeue(out var frame))
                {
                    var answer = Handle(frame);
                    if (answer.Length > 0)
                    {
                        await _stream.WriteAsync(answer, _cancel.Token);
                    }
                }
            }
        }
        catch (Exception e) when (e is OperationCanceledException or ObjectDisposedException or IOException or SocketException or AuthenticationException)
        {
        }
        finally
        {
            _registration.TrySetException(new IOException("The mower disconnected before registering"));
        }
    }

    private byte[] Handle(byte[] frame)
    {
        var buffer = _encoder.CreateReceiveBuffer(frame[1..^1], 0, frame.Length - 2);
        buffer.StxOffset = -1;
        if (!_encoder.ReadHeader(ref buffer, out var linkId) || !_encoder.VerifyHeaderChecksum(ref buffer) ||
            !_encoder.ReadPayloadAndFooter(ref buffer) || !_encoder.VerifyFooter(ref buffer))
        {
            return [];
        }

        var data = buffer.Data;
        var position = buffer.PayloadOffset + 1;
        var payload = data[position..(buffer.PayloadOffset + buffer.PayloadLength)];
        if (_registration.Task.IsCompleted)
        {
            // Registered: whatever arrives now answers the backend's own requests.
            _replies.Add(payload);
            return [];
        }

        if (buffer.Ctrl == LinkManagerCtrl)
        {
            return payload[0] switch
            {
                CreateLinkRequestId => Frame(linkId, LinkManagerCtrl, [CreateLinkResponseId, 0, .. payload[1..5]]),
                SetProtocolRequestId => Frame(linkId, LinkManagerCtrl, [SetProtocolResponseId, 0, payload[1]]),
                _ => []
            };
        }

        // Robotics protocol 1: message type (two bytes, high bit set, when above 0xFE), payload size, sub command,
        // arguments. The answer carries the message type plus one, a size, result code 0 and the out parameters.
        var msgType = (payload[0] & 0x80) != 0 ? ((payload[0] & 0x7F) << 8) | payload[1] : payload[0];
        var typeSize = (payload[0] & 0x80) != 0 ? 2 : 1;
        var subCmd = payload[typeSize + 1];
        var arguments = payload[(typeSize + 2)..];
        if (msgType != BackendRegistrationMsgType)
        {
            return [];
        }

        byte[] outParameters;
        switch (subCmd)
        {
            case RegisterWithSerial:
                _serialNumber = BitConverter.ToUInt32(arguments, 0);
                _challenge = RandomNumberGenerator.GetBytes(ChallengeLength);
                outParameters = _challenge;
                break;
            case ChallengeResponse:
                var accepted = _challenge.Length == ChallengeLength && _mowerPublicKey.VerifyData(
                    _challenge, arguments[..SignatureLength], HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                outParameters = [(byte)(accepted ? 1 : 0)];
                _registration.TrySetResult((_serialNumber, accepted));
                break;
            default:
                return [];
        }

        var responseType = (msgType + 1) | 0x8000;
        return Frame(linkId, 1, [(byte)(responseType >> 8), (byte)responseType, (byte)(outParameters.Length + 1), 0, .. outParameters]);
    }

    private byte[] Frame(uint linkId, byte ctrl, byte[] payload)
    {
        var data = new byte[payload.Length + 16];
        var buffer = _encoder.CreateSendBuffer(data);
        _encoder.WriteHeaderPrefix(ref buffer);
        _encoder.WriteHeader(ref buffer, linkId, ctrl);
        buffer.PayloadOffset = buffer.Position;
        payload.CopyTo(data, buffer.Position);
        buffer.Position += payload.Length;
        buffer.PayloadLength = payload.Length;
        _encoder.FinalizeHeader(ref buffer);
        _encoder.FinalizeMessage(ref buffer);
        return data[..buffer.Position];
    }
}
