using System;
using System.IO.Ports;
using NLog;
using JalveLor.Handheld.Petrol.Service;
using JalveLor.Bundle;
using System.Linq;
using JalveLor.FileSystem;

namespace JalveLor.Handheld.Petrol.Ehv
{
    public enum DataTypes
    {
        EHVFiles,
        UnitIDInfo,
    }

    /// <summary>
    /// Zero means success and every failure is negative. Codes are grouped by stage: -1 to -9 port
    /// and file, -20s file checks, -40s part number, -50s handshake, -60s flashing, -70 to -87 unit
    /// access. Add new codes inside their stage's block.
    /// </summary>
    public enum ErrorType
    {
        NoError = 0,
        FailsToSetPortNumber = -1,
        FailsToSetBaudRateOfCommunication = -2,
        FailsToOpenCommunicationPort = -3,
        FlashFilePathIsEmpty = -4,
        FlashfileIsNotValid = -5,
        FailsWhenFlashingMemory = -6,
        FailsToCloseComPort = -7,
        CanNotReadFlashFile = -8,
        ComportIsNotOpen = -9,

        UnableToAccessFile = -20,                       /* Unable to open the file on drive, cannot read the file */
        InvalidFileExtensionOrErrorInFile = -21,        /* File format is wrong, file does not contain: S37 record, CHS, correct ATLTXT string etc. */
        InvalidPartNumberStringInFile = -22,            /* Validation of the EHV */
        InvalidChecksum = -23,                          /* Checksum of file does not match with checksums stored in file */
        NotAbleToReadFile = -24,                        /* When the file has a valid extension and correct filename formatting but it fails to read the file */
        ErrorInPartNumber = -40,                        /* Error in part number*/
        PartNumberListDoesNotMatch = -41,               /* EHV not available for unit part number */
        TargetDoesNotAnswereAfterThreeTries = -50,      /* Target not answering after three tries sending BEL. */
        UnkownCharacterReceived = -51,                  /* Unknown character received from target instead of ACK/NACK/CAN */
        ChecksumDoesNotMatch = -52,                     /* Checksum between target and file does not match*/
        NACKFromTarget = -53,                           /* NACK from target, can be because of checksum or data size */
        CANFromTarget = -54,                            /* CAN from target, unknown reason */
        NoResponseFromTarget = -55,                     /* No answer from target after three tries */
        CanNotSendCmdToTarget = -56,

        PageCheckSumDoesNotMatch = -60,                 /* When flashing the last line of the flash file, data from target does not match with data in file,  at most 10s wiat time */
        LHexFileIsTooLarge = -61,                       /* When the DBG file causes the L.hex to overflow*/
        EHexFilesChsDoesNotMatch = -62,                 /* When the chs does not match */
        NoAnswerFromTarget = -63,                       /* When timing out waiting for an answer from target */
        AnyOtherExceptionWhenFlashingAT = -64,          /* Exception when flashing */
        NoSwVersionRecieved = -65,                      /* When the test is done the phone response should contain the software version.. */

        UnableToSetManualMode = -70,
        UnableToUnlockTarget = -71,
        UnableToOpenDiagnosticTool = -72,
        UnableToUnlockDiagnosticTool = -73,
        UnitNotFound = -74,
        UnableToResetUnit = -75,
        UnbleToWriteHID = -76,
        UnbleToWriteIPRID = -77,

        UnableToRecognizeState = -78,
        UnableToReadHIDFinalProduct = -79,
        UnableToReadSoftwarewInformation = -80,
        UnableToReadSoftwareVersion = -81,
        UnableToReadUnitHID = -82,
        UnableToReadParentHID = -83,
        UnableToReadSoftwareID = -84,
        UnableToReadUnitIPR = -85,
        UnableToReadFinalProductIPR = -86,

        ATDeliveryCheckFail = -87,
        /// <summary>
        /// The catch-all code sits far outside the grouped ranges, so it cannot collide with them.
        /// </summary>
        Exception = -1000
    }

    /// <summary>
    /// These are positive codes, separate from ErrorType. ATDeliveryCheckFail is -87 there and 109
    /// here, so convert by name and never by casting the number.
    /// </summary>
    public enum CPMS_ErrorType
    {
        ConnectToUnitFail = 102,
        ReadFingerPrintFail = 103,
        WriteProductInformationFail = 107,
        FlashProductFail = 108,
        ATDeliveryCheckFail = 109,
    }

    /// <summary>
    /// Values 0 to 5 follow the Intel HEX record types. PartNumberRecord (6) lies outside that
    /// standard set.
    /// </summary>
    public enum RecordTypes
    {
        DataRecord = 0,
        EndOfFile = 1,
        ExtendedSegmentAddressRecord = 2,
        StartSegmentAddressRecord = 3,
        ExtendedLinearAddressRecord = 4,
        StartLinearAddressRecord = 5,
        PartNumberRecord = 6
    }

    /// <summary>
    /// The byte value is a code, not the size in bytes. The codes do not step evenly (0x55 is
    /// absent), so map by name instead of computing a code from the size.
    /// </summary>
    public enum PageSize : byte
    {
        Size32 = 0x51,
        Size64 = 0x52,
        Size128 = 0x53,
        Size256 = 0x54,
        Size512 = 0x56,
        Size1024 = 0x57,
        Size2048 = 0x58,
        Size4096 = 0x59,
        Size8192 = 0x5A
    }

    /// <summary>
    /// Ones is 0, so an unset field of this type means fill with ones.
    /// </summary>
    public enum UnusedLocationFill
    {
        Ones = 0,
        Random = 1
    }
}
