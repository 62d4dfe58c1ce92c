/*
 * Describes the communication board by passing its info command and seven response key names to
 * the shared board base.
 */
using System;

namespace JalveLor.Robotics.MowerInterface.G3.Components;

public class ComInfoComponent(SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : ComponentBoardBase(
    sendHelper, cacheEnabled, expiresAfter,
    "DeviceInformation.GetComBoardInformation()",
    "boardPCBASerialNo", "boardType", "boardProdTime", "swVer", "swType", "bootSwVer", "bootSwType");
