/*
 * Updates ultrasonic loader software through IAlleZo in a fixed order. After preparing the image,
 * it sends the ultrasonic download command twice, sets the address space, and programs and
 * verifies the image. It then sends the ultrasonic boot command and the flash-boot-from-loader
 * command, and ends with a loader checksum check and restart. One-second pauses separate the
 * commands, and any exception is reported through FireUpdateFailed instead of being thrown.
 */
using System;
using JalveLor.Interfaces;
using JalveLor.AlleZo;

namespace JalveLor.FirmwareUpdate;

internal class UltrasonicLoaderSoftware : BaseSoftware
{
    public override void Update(FirmwareInfo firmwareInfo, IAlleZo alleZo)
    {
        try
        {
            base.Update(firmwareInfo, alleZo);

            UpdateFirmwareInfo(firmwareInfo);

            //Also the HW version is set in this command
            SendMessageAndCheckResponse($"SoftwareUpdate.UltrasonicSw(address:{firmwareInfo.StartAddress}, length:{firmwareInfo.SoftwareImageSize}, data:0)", 4000, 2);

            SleepForMs(1000);
            SendMessageAndCheckResponse($"SoftwareUpdate.UltrasonicSw(address:{firmwareInfo.StartAddress}, length:{firmwareInfo.SoftwareImageSize}, data:0)", 4000, 2);

            SleepForMs(1000);
            FireMessage("Setting address space...");
            SendMessageAndCheckResponse($"SoftwareUpdate.SetAddressSpace(address:{firmwareInfo.StartAddress}, length:{firmwareInfo.SoftwareImageSize}, data:0)", 13000, 2);

            //HEX from commands may begin above 0x08000000
            RunProgramming(firmwareInfo, 0);
            VerifyChecksumAndRestart(alleZo, firmwareInfo, 2000, 2000);

            // Loader software image, both loaderSW and bootSW must be updated to ensure proper functioning
            SleepForMs(1000);
            SendMessageAndCheckResponse("SoftwareUpdate.UltrasonicBootSw(address:0x08000000, length:0, data:0)", 4000, 3);
            SleepForMs(1000);

            FireMessage("Flashing boot from loader...");
            SendMessageAndCheckResponse("SoftwareUpdate.FlashBootSwFromLoaderSw(address:0x08000000, length:0, data:0)", 4000, 3);

            // Passes false, where the tracker loader update passes true to the same method.
            VerifyChecksumAndRestartLoader(alleZo, firmwareInfo, false);

            //Ultrasonic loader software update ready
            UpdateProgress = 100;

        }
        catch (Exception ex)
        {
            // Every failing step ends here, so UpdateProgress reaches 100 only when all steps
            // completed.
            FireUpdateFailed(ex.Message);
        }
    }
}
