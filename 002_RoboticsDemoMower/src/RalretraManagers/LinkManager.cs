/*
 * Handles the LinkManager family: discovery of model nodes, link creation, protocol negotiation,
 * per-link queries for version string and node id, and ping. A request naming an unknown link
 * still gets an error response and counts as handled, so it stops the chain. An unknown command
 * returns false. Any exception in a handler is logged and turned into false.
 */
using NLog;
using Robotics.DemoMower.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using JalveLor.RalretraParser;

namespace Robotics.DemoMower.RalretraManagers;

/// <summary>
/// Implements IRalretraManager directly rather than RalretraManagerBase, because Discover and Connect must
/// work before any link to the requested LinkId exists.
/// </summary>
public class LinkManager : IRalretraManager
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly DemoMower _demoMower;

    public LinkManager(DemoMower demoMower)
    {
        _demoMower = demoMower;
    }

    public bool TryHandleRequest(RalretraElement request, [NotNullWhen(true)] out RalretraResponses? response)
    {
        if (request.Family != "LinkManager")
        {
            response = null;
            return false;
        }

        // Exceptions from any handler, including reading its in-parameters, are logged below and
        // the request is declined rather than propagated.
        try
        {
            switch (request.Command)
            {
                case "Discover":
                    return Discover(request, out response);

                case "Connect":
                    return Connect(request, out response);

                case "SetProtocol":
                    return SetProtocol(request, out response);

                case "GetVersionString":
                    return GetVersionString(request, out response);

                case "GetNodeId":
                    return GetNodeId(request, out response);

                case "Ping":
                    return Ping(request, out response);
            }
        }
        catch (System.Exception e)
        {
            Logger.Error(e);
        }
        // Reached for commands not listed above and after a caught exception.
        response = null;
        return false;
    }

    private static bool Ping(RalretraElement request, out RalretraResponses response)
    {
        // Ping does no link lookup, so it answers for any LinkId.
        response = request.CloneAsResponse();
        return true;
    }

    private bool GetNodeId(RalretraElement request, out RalretraResponses response)
    {
        // An unknown link yields an error response but still returns true, so no later manager
        // sees the request.
        if (!_demoMower.TryGetNodeLink(request.LinkId, out var link))
        {
            response = request.CloneAsErrorResponse();
            return true;
        }
        else
        {
            var nodeIdResponse = request.CloneAsResponse();
            // A node without a static id reports 0.
            nodeIdResponse.OutParameters["nodeId"].Value = link.Node.StaticId ?? 0;
            response = nodeIdResponse;
            return true;
        }
    }

    private bool GetVersionString(RalretraElement request, out RalretraResponses ralretraResponses)
    {
        if (!_demoMower.TryGetNodeLink(request.LinkId, out var link))
        {
            ralretraResponses = request.CloneAsErrorResponse();
            return true;
        }

        var response = request.CloneAsResponse();
        response.OutParameters["versionString"].Value = link.Node.RalretraVersion;
        ralretraResponses = response;
        return true;
    }

    private bool SetProtocol(RalretraElement request, out RalretraResponses ralretraResponses)
    {
        var response = request.CloneAsResponse();
        // The requested protocol is echoed back with result 1 whatever its value, so every
        // protocol is accepted.
        response.OutParameters["protocol"].Value = request.InParameters["protocol"].ValueAsUInt8;
        response.OutParameters["result"].Value = (byte)1;
        ralretraResponses = response;
        return true;
    }

    private bool Connect(RalretraElement request, out RalretraResponses ralretraResponses)
    {
        // nodeType is read unsigned and cast to int below; in the default unchecked context,
        // 4294967295 becomes -1.
        var linkId = request.InParameters["linkId"].ValueAsUInt32;
        var nodeType = request.InParameters["nodeType"].ValueAsUInt32;
        var name = request.InParameters["name"].ValueAsString;
        if (_demoMower.TryCreateLink(linkId, (int)nodeType, name, out _))
        {
            var response = request.CloneAsResponse();
            // The reported newLinkId is the linkId the caller asked for; the link object from
            // TryCreateLink is discarded.
            response.OutParameters["newLinkId"].Value = linkId;
            ralretraResponses = response;
            return true;
        }
        // When TryCreateLink refuses, the caller gets an error response and the request still
        // counts as handled.
        ralretraResponses = request.CloneAsErrorResponse();
        return true;
    }

    /// <summary>
    /// Produces one response per model node, all sharing the caller's tracebackId; with no nodes
    /// the result is an empty RalretraResponses.
    /// </summary>
    private bool Discover(RalretraElement request, out RalretraResponses ralretraResponses)
    {
        // Read once, so every per-node response carries the same traceback id.
        var tracebackId = request.InParameters["tracebackId"].ValueAsUInt32;
        List<RalretraElement> nodeResponses = [];
        foreach (var nodeModel in _demoMower.MowerModel.Nodes)
        {
            var clonedRequest = request.CloneElement();
            // Unlike the CloneAsResponse calls elsewhere, each clone is made into an Ok response
            // by hand before its out parameters are filled.
            clonedRequest.ResponseResult = ResponseResult.Ok;
            clonedRequest.EncodeAsType = RalretraElementType.Response;
            clonedRequest.OutParameters["tracebackId"].Value = tracebackId;
            clonedRequest.OutParameters["nodeType"].Value = nodeModel.Type;
            clonedRequest.OutParameters["nodeName"].Value = nodeModel.Name;
            nodeResponses.Add(clonedRequest);
        }

        ralretraResponses = new RalretraResponses([.. nodeResponses]);
        return true;
    }
}
