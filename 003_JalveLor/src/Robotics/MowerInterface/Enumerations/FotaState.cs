namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum FotaState
    {
        /// <summary>
        /// MOWER_FOTA_STATE_UNKNOWN = -1
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// MOWER_FOTA_STATE_DISABLED = 0
        /// </summary>
        Disabled = 0,

        /// <summary>
        /// MOWER_FOTA_STATE_IDLE = 1
        /// </summary>
        Idle = 1,

        /// <summary>
        /// MOWER_FOTA_STATE_TRANSFERRING_SW = 2
        /// </summary>
        TransferringSoftware = 2,

        /// <summary>
        /// MOWER_FOTA_STATE_TRANSFER_PAUSED = 3
        /// </summary>
        TransferPaused = 3,

        /// <summary>
        /// MOWER_FOTA_STATE_SW_READY_FOR_INSTALLATION = 4
        /// </summary>
        SoftwareReadyForInstallation = 4,

        /// <summary>
        /// MOWER_FOTA_STATE_INSTALLING_SW = 5
        /// </summary>
        InstallingSoftware = 5,

        /// <summary>
        /// MOWER_FOTA_STATE_AUTOMATIC_INSTALLATION_PENDING = 6
        /// </summary>
        AutomaticInstallationPending = 6
    }
}
