/*
 * Firmware kinds that serialize to JSON as names instead of numbers.
 */
using System.Text.Json.Serialization;

namespace Robotics.DemoMower.RalretraManagers;

[JsonConverter(typeof(JsonStringEnumConverter))]
internal enum InstallerFirmwareType
{
    Installer = 0,
    Boot = 1,
    Application = 2,
    Sub = 3
}
