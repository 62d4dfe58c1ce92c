/*
 * Looks up elements in a RALRETRA model by their protocol keys and builds response copies of
 * request elements. Every lookup and response helper returns a clone, so callers can set values
 * and results freely.
 */
using System.Diagnostics;
using JalveLor.RalretraParser;

namespace Robotics.DemoMower;

internal static class RalretraElementExtensions
{
    /// <summary>
    /// Returns a clone, so the caller can change the element without touching the shared RALRETRA model.
    /// </summary>
    public static RalretraElement? GetElementByRequestId(
        this RalretraModel ralretraModel,
        byte requestId)
    {
        // Elements with no requestId, or whose value does not parse as a byte (such as "300"), are
        // skipped, and the first match wins.
        var foundElement = ralretraModel.Elements.FirstOrDefault(el => el.Protocol.TryGetValue("requestId", out var elementReqId) &&
                                                                   byte.TryParse(elementReqId, out var parsedElementReqId) &&
                                                                   parsedElementReqId == requestId);
        return foundElement?.CloneElement();
    }

    public static RalretraElement? GetElement(this RalretraModel ralretraModel, ushort family, ushort command)
    {
        var foundElement = ralretraModel.Elements.FirstOrDefault(el =>
        {
            if (!el.Protocol.TryGetValue("msgType", out var msgTypeAsString) ||
                !el.Protocol.TryGetValue("subCmd", out var subCmdAsString))
            {
                return false;
            }

            // Unlike a missing key, a present but unparsable value stops the whole search. With
            // msgType "70000" the lookup throws even if a later element would match.
            if (!ushort.TryParse(msgTypeAsString, out var msgType) ||
                !ushort.TryParse(subCmdAsString, out var subCmd))
            {
                throw new InvalidOperationException($"Could not parse msgType: {msgTypeAsString}, subCmd: {subCmdAsString}");
            }

            return msgType == family &&
                   subCmd == command;
        });

        return foundElement?.CloneElement();
    }

    public static RalretraElement CloneAsErrorResponse(this RalretraElement request)
    {
        // Error and access-denied responses both start from CloneAsResponse, so they are also
        // encoded as responses; only the result differs.
        var response = request.CloneAsResponse();
        response.ResponseResult = ResponseResult.Error;
        return response;
    }

    public static RalretraElement CloneAsResponse(this RalretraElement request)
    {
        var response = request.CloneElement();
        response.ResponseResult = ResponseResult.Ok;
        response.EncodeAsType = RalretraElementType.Response;
        return response;
    }

    public static RalretraElement CloneAsAccessDenied(this RalretraElement request)
    {
        var response = request.CloneAsResponse();
        response.ResponseResult = ResponseResult.AccessDenied;
        return response;
    }

    /// <summary>
    /// Any result other than Ok throws. StackTraceHidden keeps this method out of the trace, so the
    /// trace points at the caller.
    /// </summary>
    [StackTraceHidden]
    public static void EnsureOkResponse(this RalretraElement ralretraElement)
    {
        if (ralretraElement.ResponseResult != ResponseResult.Ok)
        {
            throw new Exceptions.RalretraElementNotOkException(ralretraElement);
        }
    }
}
