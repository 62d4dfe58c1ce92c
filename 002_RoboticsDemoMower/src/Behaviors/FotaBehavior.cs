/*
 * Runs a firmware-over-the-air session for a demo mower against a backend. ExecuteAsync first
 * checks that FOTA is enabled and available, that a host name and a port are set, and that
 * MowerCrypto can be used. It then opens a TcpClientCircuit and hands PerformFotaHandshakeAsync to
 * ConnectAsync as the handshake callback. That callback reads the serial number through the
 * _demoMower field, so ExecuteAsync must set the field before connecting. The handshake builds an
 * AlleZo session over the stream, creates a link and a backend DeviceNode, then registers with a
 * signed challenge. Once connected, ExecuteAsync waits for the circuit's CommunicationTask to
 * finish.
 */
using System.IO;
using Robotics.DemoMower.Exceptions;
using JalveLor.AlleZo;
using JalveLor.Protocols.Seltedor;
using JalveLor.Linking;
using Robotics.DemoMower.Sockets;
using JalveLor;
using Robotics.DemoMower.Protocol;
using JalveLor.RalretraParser;
using NLog;


namespace Robotics.DemoMower.Behaviors;

public class FotaBehavior(bool useSsl = true) : IBehavior
{
    /// <summary>
    /// Passed to TcpClientCircuit and written to the connection log line.
    /// </summary>
    private bool _useSsl = useSsl;
    /// <summary>
    /// Used as the serial read timeout and as the timeout of every SendAsync in the handshake.
    /// </summary>
    private const int ReadTimeoutMs = 5000;
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Assigned only by ExecuteAsync. The handshake callback reads the serial number from it, so it
    /// must be set before ConnectAsync runs.
    /// </summary>
    private DemoMower _demoMower;
    
    public async Task ExecuteAsync(DemoMower demoMower, CancellationToken cancellationToken)
    {
        _demoMower = demoMower;
        _logger.Info("Executing FOTA behavior");
        var mowerFota = demoMower.MowerModel.Fota;
        // Each Ensure throws DemoMowerException on a false condition, so the behavior stops before
        // any socket is opened.
        ThrowHelper.Ensure(mowerFota.Enabled, "FOTA is not enabled, exiting behavior");
        ThrowHelper.Ensure(mowerFota.Available, "FOTA is not available, exiting behavior");
        ThrowHelper.Ensure(!string.IsNullOrEmpty(mowerFota.HostName) && mowerFota.Port != 0,
            "FOTA host name or port is not set, exiting behavior");
        // Checked up front because the handshake needs MowerCrypto.SignChallenge.
        ThrowHelper.Ensure(MowerCrypto.IsAvailable(),
            "MowerCrypto is not available: missing PEM file");


        _logger.Info("Connecting to FOTA host: {hostName}:{port}, using SSL:{sslOn}", mowerFota.HostName,
            mowerFota.Port, _useSsl);

        using var clientCircuit = new TcpClientCircuit(demoMower, mowerFota.HostName, mowerFota.Port, _useSsl);
        if (!await clientCircuit.ConnectAsync(PerformFotaHandshakeAsync, cancellationToken))
        {
            throw new DemoMowerException("Failed to start TCP communication with FOTA backend");
        }

        _logger.Info("FOTA handshake completed, opened communication to FOTA backend");
        // Keeps the behavior running as long as the connection. The circuit is disposed only after
        // this await completes.
        await clientCircuit.CommunicationTask;
    }

    private async Task PerformFotaHandshakeAsync(Stream inputStream, CancellationToken cancellationToken)
    {
        using var alleZo = new AlleZo(null, null);
        using var serialIo = new SyncReadSerialIO(inputStream, ReadTimeoutMs, true);
        var protocol = new SeltedorLinked(alleZo.Parser);
        // The order is Init, then the protocol's InitAsync, then SetProtocol. The session is
        // marked Connected only after all three.
        alleZo.Init(serialIo, null, false, 0, 0x2B18);
        await protocol.InitAsync(alleZo, new Dictionary<string, string>(), cancellationToken);
        alleZo.SetProtocol(protocol);
        alleZo.ConnectionStatus = AlleZoConnectionStatus.Connected;

        // Random.Shared.Next() returns a value from 0 up to int.MaxValue minus 1, so the cast to
        // uint never wraps.
        var newLinkId = (uint)Random.Shared.Next();
        var parser = (Parser)alleZo.Parser;
        // The backend definition is loaded before any send, so the LinkManager and
        // BackendRegistration command strings can be parsed.
        parser.LoadRalretraDefinition(FotaBackendRalretraDefinition.Name, FotaBackendRalretraDefinition.Definition);
        (await alleZo.SendAsync($"LinkManager.CreateLink(newLinkId: {newLinkId})", cancellationToken, ReadTimeoutMs))
            .EnsureOkResponse();
        (await alleZo.SendAsync($"LinkManager.SetProtocol(protocol: {(byte)Protocol.Protocol.AlignBlePacketized})", cancellationToken, ReadTimeoutMs,
                linkId: newLinkId))
            .EnsureOkResponse();
        // Binds the backend node to the newly created link. It is registered with the LinkHost and
        // given the parser's loaded model before any requests go through it.
        var serverNode = new DeviceNode(
            alleZo, null,
            new NodeDescriptor(255, "FotaBackend", alleZo.Link, 0),
            newLinkId,
            alleZo.Link, alleZo.LinkHost);
        serverNode.PayloadType = (int)PayloadType.RoboticsProtocol1;
        (alleZo.LinkHost as LinkHost)!.AddNode(serverNode);
        serverNode.Model = parser.LoadedModel;

        var registerWithSerialResponse =
            await serverNode.SendAsync(
                $"BackendRegistration.RegisterWithSerial(serialNumber: {_demoMower.MowerModel.System.SerialNumber})",
                cancellationToken, ReadTimeoutMs);
        registerWithSerialResponse.EnsureOkResponse();
        // The challenge bytes from the registration reply are signed. The signature is then
        // embedded in the command text as hex using the X2 format.
        var challenge = registerWithSerialResponse.GetParameter<byte[]>("challenge");
        var signature = MowerCrypto.SignChallenge(challenge);
        var challengeResponseResult = await serverNode.SendAsync($"BackendRegistration.ChallengeResponse(challengeResponse: {signature.ToHexString(0, "{0:X2}")})",
            cancellationToken, ReadTimeoutMs);
        challengeResponseResult.EnsureOkResponse();
        var accepted = challengeResponseResult.GetParameter<bool>("registrationSuccessful");
        // A reply without an ok result has already thrown through EnsureOkResponse. This branch
        // covers an ok reply that reports a false registrationSuccessful.
        if (accepted == false)
        {
            throw new DemoMowerException("Failed to sign challenge");
        }
    }
}
