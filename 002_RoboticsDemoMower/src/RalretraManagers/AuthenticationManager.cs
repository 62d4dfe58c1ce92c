/*
 * Answers the Authentication family for a node link: login by challenge, operator PIN, logout, and
 * reading the current level. Login takes two calls. InitiateAuthenticationV2 stores the requested
 * level on the link, and ChallengeResponseV2 then applies whatever level is stored. Commands not
 * listed here, and any exception, leave the request unanswered.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using NLog;
using Robotics.DemoMower.Models;
using JalveLor.RalretraParser;

namespace Robotics.DemoMower.RalretraManagers;

public class AuthenticationManager : RalretraManagerBase
{
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    public AuthenticationManager(DemoMower demoMower)
        : base(demoMower)
    {
    }

    protected override bool HandleRequest(NodeLink nodeLink, RalretraElement request, [NotNullWhen(true)] out RalretraElement? response)
    {
        if (request.Family != "Authentication")
        {
            response = null;
            return false;
        }

        // An exception from a handler, such as an InParameters lookup that fails, is logged, and
        // the request falls through as unanswered.
        try
        {
            switch (request.Command)
            {
                case "InitiateAuthenticationV2":
                    return InitiateAuthenticationV2(nodeLink, request, out response);

                case "ChallengeResponseV2":
                    return ChallengeResponseV2(nodeLink, request, out response);

                case "GetLoginLevel":
                    return GetLoginLevel(nodeLink, request, out response);

                case "Logout":
                    return Logout(nodeLink, request, out response);

                case "EnterOperatorPin":
                    return EnterOperatorPin(nodeLink, request, out response);
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to handle request");
        }

        response = null;
        return false;
    }

    private bool EnterOperatorPin(NodeLink nodeLink, RalretraElement request, out RalretraElement? response)
    {
        var pin = request.InParameters["pin"].ValueAsUInt16;
        // A matching PIN raises the link straight to Operator without a challenge. A wrong PIN
        // still counts as handled and returns an Error response.
        if (pin == _demoMower.MowerModel.Pin)
        {
            response = request.CloneAsResponse();
            nodeLink.RequestLoginLevel(LoginLevel.Operator);
            nodeLink.ApplyRequestedLoginLevel();
        }
        else
        {
            response = request.CloneAsErrorResponse();
        }

        return true;
    }

    private static bool Logout(NodeLink nodeLink, RalretraElement request, out RalretraElement? response)
    {
        nodeLink.RequestLoginLevel(LoginLevel.None);
        nodeLink.ApplyRequestedLoginLevel();
        response = request.CloneAsResponse();
        return true;
    }

    private static bool GetLoginLevel(NodeLink nodeLink, RalretraElement request, out RalretraElement? response)
    {
        response = request.CloneAsResponse();
        response.OutParameters["loginLevel"].Value = (byte)nodeLink.LoginLevel;
        return true;
    }

    private static bool ChallengeResponseV2(NodeLink nodeLink, RalretraElement request, out RalretraElement? response)
    {
        response = request.CloneAsResponse();
        // The reported success is whatever ApplyRequestedLoginLevel returns for the level stored
        // by InitiateAuthenticationV2.
        response.OutParameters["authenticationSuccessful"].Value = nodeLink.ApplyRequestedLoginLevel();
        return true;
    }

    private static bool InitiateAuthenticationV2(NodeLink nodeLink, RalretraElement request, out RalretraElement? response)
    {
        // The requested level is cast from a byte and echoed back as keyId; for example, a level
        // byte of 3 gives keyId 3.
        var loginLevel = (LoginLevel)request.InParameters["loginLevel"].ValueAsUInt8;
        nodeLink.RequestLoginLevel(loginLevel);

        response = request.CloneAsResponse();
        response.OutParameters["keyId"].Value = (byte)loginLevel;
        // Each call sends 256 fresh random bytes as the challenge.
        var challenge = new byte[256];
        RandomNumberGenerator.Fill(challenge);
        response.OutParameters["challenge"].Value = challenge;
        return true;
    }
}
