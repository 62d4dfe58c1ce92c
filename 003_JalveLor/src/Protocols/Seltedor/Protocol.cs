/*
 * Enums for the link protocol: payload and protocol variants, linked sub-protocols, and result
 * codes for two protocol generations.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Security.Cryptography;

namespace JalveLor.Protocols.Seltedor
{
    public enum PayloadType
    {
        RoboticsProtocol1,
        RoboticsProtocol2
    }
    public enum SeltedorProtocolType
    {
        Seltedor,
        Seltedor2,

        // New stuff for having a link layer on top of Robotics Ptrotocol 1.
        // Linked payload doesn't specify what comes after it.
        Linked
    }

    public enum LinkedSubProtocol
    {
        Unknown = 0,
        LinkManager = 1,
        Data = 2,
        Amg4 = 3
    }

    /// <summary>
    /// The numbering differs from SeltedorProtocolType: Seltedor2 is 2 here but 1 there, so
    /// converting between the two by integer value doesn't match members by name.
    /// </summary>
    public enum ProtocolType
    {
        Seltedor,
        SeltedorLinked,
        Seltedor2
    }
    /// <summary>
    /// The values rise from Ok = 0 to Timeout = 12, and codes 0 to 10 sit at the same positions as
    /// ResultCodesRoboticsProtocol2 (for example InvalidPin 9, MowerBlocked 10); only this enum has
    /// Empty 11 and Timeout 12.
    /// </summary>
    public enum ResultCodes
    {
        Ok = 0,
        Unknown,
        Value,
        Range,
        NotAvailable,
        Access,
        Group,
        Id,
        Busy,
        InvalidPin,
        MowerBlocked,
        Empty,
        Timeout
    }

    public enum ResultCodesRoboticsProtocol2
    {
        Ok = 0,
        Unknown,
        ParameterOfIncorrectValue,
        ParameterOutOfRange,
        NotAvailable,
        AccessDenied,
        InvalidGroup,
        UnknownCommand,
        DeviceBusy,
        InvalidPin,
        MowerBlocked
    }
}
