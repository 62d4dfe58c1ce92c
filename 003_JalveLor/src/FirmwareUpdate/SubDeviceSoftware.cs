/*
 * Updates a sub-device's firmware over an IAlleZo link by sending a fixed sequence of text
 * commands and checking each response. Update runs the base step and prepares the main image, then
 * programs a boot loader image chosen by the version the device reports, switches the device into
 * download mode, sets the address space, programs the main image and verifies its checksum before
 * restart. The boot loader images are embedded as text and parsed into a FirmwareInfo by
 * HexFileReader. An exception inside Update or SendBootLoader is turned into an update-failed
 * event carrying its message instead of propagating.
 */
using NLog;
using System;
using JalveLor.HexReader;
using JalveLor.Interfaces;
using JalveLor.AlleZo;

namespace JalveLor.FirmwareUpdate;

internal class SubDeviceSoftware : BaseSoftware
{
    private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    public override void Update(FirmwareInfo firmwareInfo, IAlleZo alleZo)
    {
        try
        {
            // The base step is inside the try, so a failure there is also reported through
            // FireUpdateFailed rather than thrown.
            base.Update(firmwareInfo, alleZo);

            UpdateFirmwareInfo(firmwareInfo);

            // The boot loader is handled first, before the device is put into slave download mode.
            SendBootLoader(alleZo);
            SleepForMs(1000);

            // Address and length come from the image as reshaped by UpdateFirmwareInfo, and this
            // same string is sent twice with a one-second pause between the sends.
            string message = $"SoftwareUpdate.SlaveSw(address:{firmwareInfo.StartAddress}, length:{firmwareInfo.SoftwareImageSize}, data:0)";

            //Send the software download command. This sets slave to download mode. Data bytes for this command will be defined later on.
            SendMessageAndCheckResponse(message, 4000);

            //Other software images
            SleepForMs(1000);
            SendMessageAndCheckResponse(message, 4000);

            FireMessage("Setting address space...");
            // Uses SoftwareImageSize as the length, whereas the boot loader path in SendBootLoader
            // passes Size.
            SendMessageAndCheckResponse($"SoftwareUpdate.SetAddressSpace(address:{firmwareInfo.StartAddress}, length:{firmwareInfo.SoftwareImageSize}, data:0)");

            //Programming
            RunProgramming(firmwareInfo, 10);

            //Verify CRC and restart
            VerifyChecksumAndRestart(alleZo, firmwareInfo, 90000, 2000);

            //Sub-device software update ready
            UpdateProgress = 100;
        }
        catch (Exception ex)
        {
            // Only the message is kept: the exception type and stack trace are dropped, and the
            // UpdateProgress = 100 line is skipped.
            FireUpdateFailed(ex.Message);
        }
    }

    /// <summary>
    /// Prepares the main image in place: split it into 50-byte data blocks, fill empty space,
    /// compute the checksum and patch it into the image.
    /// </summary>
    protected override void UpdateFirmwareInfo(FirmwareInfo firmwareInfo)
    {
        uint blockSize = 50; //50 data bytes + 4 address bytes + 2 checksum bytes = 56 bytes in total
        firmwareInfo.SplitIntoBlocks(blockSize);
        firmwareInfo.FillEmptySpace(blockSize);
        firmwareInfo.CalculateChecksum();
        firmwareInfo.PatchCheckSum(blockSize);
    }

    private void SendBootLoader(IAlleZo alleZo)
    {
        try
        {
            // The reply both acknowledges the command and carries the device's boot software
            // version.
            var response = alleZo.Send("SoftwareUpdate.SlaveBootSw(address:0xA0, length:0, data:0)");

            if (response.ResponseResult != RalretraParser.ResponseResult.Ok)
            {
                // Thrown only to reach the catch below, which reports it.
                throw new InvalidOperationException($"Software update failed! Response result: {response.ResponseResult}");
            }

            // The unsigned version is cast to int for the switch in
            // TryCreateFirmwareInfoFromBootLoadVersion; for example, a reported 258 selects the
            // second embedded image.
            var swBootVersion = response.OutParameters["bootSwVersion"].ValueAsUInt32;

            // A fresh FirmwareInfo, filled by the Try method and used only for the boot loader; it
            // is separate from the main image passed to Update.
            var firmwareInfo = new FirmwareInfo();
            // An unrecognised version returns false, so nothing is programmed here and no failure
            // event is raised.
            if (TryCreateFirmwareInfoFromBootLoadVersion((int)swBootVersion, firmwareInfo))
            {
                SendMessageAndCheckResponse($"SoftwareUpdate.SetAddressSpace(address:{firmwareInfo.StartAddress}, length:{firmwareInfo.Size}, data:0)");
                SleepForMs(1000);
                FireMessage("Software update started for sub-device loader");
                // Programs the boot loader image with 0 as the second RunProgramming argument,
                // where the main image uses 10.
                RunProgramming(firmwareInfo, 0);
            }
        }
        catch (Exception ex)
        {
            // Swallows the failure after reporting it, so control returns to Update, which goes on
            // with the download command.
            FireUpdateFailed(ex.Message);
        }

    }

    /// <summary>
    /// Maps a reported boot loader version to one of three embedded images, loads it into
    /// firmwareInfo and prepares it in 50-byte blocks; any other version logs a warning and returns
    /// false with firmwareInfo left untouched.
    /// </summary>
    private bool TryCreateFirmwareInfoFromBootLoadVersion(int bootLoaderVersion, FirmwareInfo firmwareInfo)
    {
        string data;
        switch (bootLoaderVersion)
        {
            case 256:
                //V01_00 (1.0), older sub device
                data = @"S00F000044656275675C626C2E736D3899
S11300A05F3F907209008E16CD605FB690E7005CEA
S11300B04CB790A12126F1A620B7885F3F90E600B7
S11300C0A12026073F8AAE4000200C3F8AAE008064
S11300D0425858581C8000905FCD605F9EB78B9F3C
S11300E0B78CA620C7505B43C7505C4F92BD008AB3
S11300F05C9FB78C4F92BD008A5C9FB78C4F92BDBA
S1130100008A5C9FB78C4F92BD008A7205505FFBDA
S113011090A30007270A905C1D00031C008020B9EF
S1130120B690B18827085F3C90B690972090815F85
S1130130720D008E1A720000940BA601C7505B4327
S1130140C7505C200A3581505B357E505C3F94CDAE
S1130150605FF692A7008A720C008E057205505FEC
S1130160FB9FB18827035C20E6720D008E057205A3
S1070170505FFB815C
S903FFFFFE";
                break;
            case 258:
                /* V01_02 (1.2), the SingleDevice (code V01_03) must update to this boot level */
                data = @"S00F000044656275675C626C2E736D3899
S11300A05F3F903F977209008E16CD606DB690E762
S11300B0005C4CB790A12126F1A620B7885F3F9041
S11300C0E600A12026073F8AAE4000200C3F8AAEFE
S11300D00080425858581C8000905FCD606D9EB7D8
S11300E08B9FB78CA620C7505B43C7505C4F92BD13
S11300F0008A5C9FB78C4F92BD008A5C9FB78C4F7F
S113010092BD008A5C9FB78C4F92BD008A720050EA
S11301105F077205505FFB20047210009790A300E4
S113012007270A905C1D00031C008020AEB690B126
S113013088271C5F3C90B69097CC00C09D9D9D9DE8
S11301409D9D9D9D9D9D9D9D9D9D9D9D9D9D9D81F7
S1130150CD606D5F3F98720D008E18720000940B95
S1130160A601C7505B43C7505C20083581505B35FE
S11301707E505C3F94CD606DF692A7008A720C00AD
S11301808E137200505F077205505FFB20047210DB
S11301900098CD606D9FB18827035C20D8720D0054
S11301A08E107200505F077205505FFB20217210A1
S11301B00098201B9D9D9D9D9D9D9D9D9D9D9D9D0C
S11301C09D9D9D9D9D9D9D9D9D9D9D9D9D9D9D8177
S903FFFFFE";
                break;
            case 259:
                /* V01_03 (1.3), upgrade to dual USB (TA3) */
                data = @"S00F000044656275675C626C2E736D3899
S11300A05F3F903F967209008E16CD6065B690E76B
S11300B0005C4CB790A12126F1A620B7885F3F9041
S11300C0E600A12026073F8AAE4000200C3F8AAEFE
S11300D00080425858581C8000905FCD60659EB7E0
S11300E08B9FB78CA620C7505B43C7505C4F92BD13
S11300F0008A5C9FB78C4F92BD008A5C9FB78C4F7F
S113010092BD008A5C9FB78C4F92BD008A720050EA
S11301105F077205505FFB20047210009690A300E5
S113012007270A905C1D00031C008020AEB690B126
S113013088271C5F3C90B69097CC00C09D9D9D9DE8
S11301409D9D9D9D9D9D9D9D9D9D9D9D9D9D9D81F7
S1130150CD60655F3F97720D008E18720000940B9E
S1130160A601C7505B43C7505C20083581505B35FE
S11301707E505C3F94F692A7008A720C008E137234
S113018000505F077205505FFB200472100097CD8A
S113019060659FB18827035C20DB720D008E1072AE
S11301A000505F077205505FFB20247210009720F7
S11301B01E9D9D9D9D9D9D9D9D9D9D9D9D9D9D9DEA
S11301C09D9D9D9D9D9D9D9D9D9D9D9D9D9D9D8177
S903FFFFFE";
                break;

            default:
                _logger.Warn($"Could not get boot loader for: {bootLoaderVersion}");
                return false;
        }

        // Parses the embedded text into firmwareInfo, which is why the caller passes in a new
        // instance.
        HexFileReader.CreateFirmwareInfoFromString(data, firmwareInfo);
        // Uses the same block size as UpdateFirmwareInfo, but no PatchCheckSum step follows the
        // checksum here.
        firmwareInfo.SplitIntoBlocks(50); //50 data bytes + 4 address bytes + 2 checksum bytes = 56 bytes in total
        firmwareInfo.FillEmptySpace(50);
        firmwareInfo.CalculateChecksum();
        return true;
    }
}
