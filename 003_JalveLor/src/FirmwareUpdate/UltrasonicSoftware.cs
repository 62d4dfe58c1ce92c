/*
 * Updates ultrasonic software through IAlleZo in one fixed sequence: prepare the image, send the
 * ultrasonic download command twice with a one-second pause, set the address space, then program
 * the image and verify its checksum before restart. It follows the ultrasonic loader update up to
 * that verification but sends no boot commands afterwards. Any exception is reported through
 * FireUpdateFailed instead of being thrown.
 */
using System;
using JalveLor.Interfaces;
using JalveLor.AlleZo;

namespace JalveLor.FirmwareUpdate;

internal class UltrasonicSoftware : BaseSoftware
{
    public override void Update(FirmwareInfo firmwareInfo, IAlleZo alleZo)
    {
        try
        {
            base.Update(firmwareInfo, alleZo);

            UpdateFirmwareInfo(firmwareInfo);

            // Also the HW version is set in this command
            SendMessageAndCheckResponse($"SoftwareUpdate.UltrasonicSw(address:{firmwareInfo.StartAddress}, length:{firmwareInfo.SoftwareImageSize}, data:0)", 4000, 2);

            SleepForMs(1000);
            SendMessageAndCheckResponse($"SoftwareUpdate.UltrasonicSw(address:{firmwareInfo.StartAddress}, length:{firmwareInfo.SoftwareImageSize}, data:0)", 4000, 2);

            SleepForMs(1000);
            FireMessage("Setting address space...");
            SendMessageAndCheckResponse($"SoftwareUpdate.SetAddressSpace(address:{firmwareInfo.StartAddress}, length:{firmwareInfo.SoftwareImageSize}, data:0)", 13000, 2);

            //HEX from commands may begin above 0x08000000
            RunProgramming(firmwareInfo, 0);
            VerifyChecksumAndRestart(alleZo, firmwareInfo, 2000, 2000);

            //Ultrasonic software update ready
            UpdateProgress = 100;

        }
        catch (Exception ex)
        {
            // UpdateProgress is set to 100 only if no step threw.
            FireUpdateFailed(ex.Message);
        }
    }
}
