/*
 * A test double for a serial port that answers each sent frame with an encoded response built from
 * the request itself. Send drops the frame's first and last byte and decodes the rest with a
 * LinkManagerEncoder owned by the given protocol. It passes a clone of the decoded element to
 * GetResponseTo and raises BytesReceived with the result synchronously. Subclasses override
 * GetResponseTo to shape the reply, and EncodeAsResponse turns an element back into bytes using
 * the node passed to the constructor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Interfaces;
using JalveLor.Linking;
using JalveLor.Protocols.Seltedor;
using JalveLor.RalretraParser;

namespace JalveLor.UnitTesting;

internal class CustomResponseSerialIo : IOutLimitedSerialIO
{
    private readonly LinkManagerEncoder _linkManagerEncoder;
    private readonly IParser _parser;
    private readonly INode _node;
    public bool IsOpen { get; set; } = true;

    public CustomResponseSerialIo(IParser parser, SeltedorLinked protocol, INode node)
    {
        _parser = parser;
        _node = node;
        _linkManagerEncoder = new LinkManagerEncoder { Owner = protocol };
    }

    public event EventHandler<byte[]> BytesReceived;
    public event EventHandler<byte[]> BytesSent;
    public event EventHandler<string> Connected;
    public event EventHandler<string> ConnectionFailed;
    public event EventHandler<string> Disconnected;

    public int MaxOutstandingBytes => 200;

    public void Terminate()
    {
    }

    public void Close()
    {
    }

    public bool Open()
    {
        return IsOpen;
    }

    public void Init(string portName = "")
    {
    }

    public void Send(byte[] message)
    {
        BytesSent?.Invoke(this, message);

        // A message shorter than two bytes throws at this allocation.
        var requestRaw = new byte[message.Length - 2];
        Array.Copy(message, 1, requestRaw, 0, message.Length - 2);

        var request = _linkManagerEncoder.Decode(requestRaw, 0, message.Length, out _, out _, out var linkId, out _,
            out _, out _, _parser, out var transactedId, new List<RalretraElement>());
        // The decoded link id is copied onto the request so that the clone, and the reply that
        // EncodeAsResponse encodes for response.LinkId, use the same link.
        request.LinkId = linkId;
        request.TransactionId = transactedId;

        var response = GetResponseTo(request.CloneElement());
        BytesReceived?.Invoke(this, response);
    }

    /// <summary>
    /// The base reply echoes the request, except that LinkManager.GetVersionString gets its
    /// versionString out parameter set to HelloWorld.
    /// </summary>
    public virtual byte[] GetResponseTo(RalretraElement ralretraElement)
    {
        if (ralretraElement.FamilyAndCommand == "LinkManager.GetVersionString") 
            ralretraElement.OutParameters["versionString"].Value = "HelloWorld";

        return EncodeAsResponse(ralretraElement);
    }

    public void SetResponse(byte[] response)
    {
        BytesReceived?.Invoke(this, response);
    }

    public Task SendAsync(byte[] message, CancellationToken cancel)
    {
        Send(message);
        return Task.CompletedTask;
    }

    public Task<bool> OpenAsync(CancellationToken cancel)
    {
        return Task.FromResult(Open());
    }

    internal byte[] EncodeAsResponse(RalretraElement element)
    {
        //exchange the OutParameters with InParameters.
        var response = element.CloneElement();
        response.EncodeAsType = RalretraElementType.Response;

        var responseRaw = new byte[256];

        // The flag is 0 only for LinkManager commands other than GetVersionString.
        // LinkManager.GetVersionString gives 1, any other LinkManager command gives 0, and any
        // other family gives 1.
        byte first = (byte)((element.Family == "LinkManager") &&
                            (element.Command != "GetVersionString")
            ? 0
            : 1);

        var len = _linkManagerEncoder.Encode(response, response.LinkId, first, responseRaw, 0,
            _node, out var transactedId);

        //shorten the byte[]
        var encodedResponse = new byte[len];
        Array.Copy(responseRaw, 0, encodedResponse, 0, len);

        return encodedResponse;
    }
}
