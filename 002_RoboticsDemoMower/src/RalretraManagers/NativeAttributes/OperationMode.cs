/*
 * Selects either all operations or only the checksum operation.
 */
namespace Robotics.DemoMower.RalretraManagers.NativeAttributes;

internal enum OperationMode
{
    All = 0,
    ChecksumOnly = 1
}
