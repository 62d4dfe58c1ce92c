namespace Robotics.ConsumerProgramming.Enums
{
    /// <summary>
    /// Device check stages; explicit values 0 to 5 fix each member's number.
    /// </summary>
    public enum ConnectedMowerStatus
    {
        CollectingDeviceInfo = 0,
        DeviceNotSupported = 1,
        SearchingForFirmware = 2,
        FailedToDownloadFirmware = 3,
        FirmwareUpToDate = 4,
        FirmwareUpdateAvailable = 5,
    }
}
