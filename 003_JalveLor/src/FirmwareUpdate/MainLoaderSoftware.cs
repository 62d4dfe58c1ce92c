/*
 * Updates the main loader. It runs the main-software sequence with a 10 ms pause between blocks
 * and an 8 s link closure after verify, then requests the boot software, flashes it from the
 * loader and restarts the link, setting progress to 95 and then 100.
 */
using JalveLor.AlleZo;

namespace JalveLor.FirmwareUpdate
{
    public class MainLoaderSoftware : BaseSoftware
    {
        public override void Update(FirmwareInfo firmwareInfo, IAlleZo alleZo)
        {
            try
            {
                base.Update(firmwareInfo, alleZo);

                UpdateFirmwareInfo(firmwareInfo);
                string cmd = $"SoftwareUpdate.MainSW(address:{firmwareInfo.StartAddress}, length:{firmwareInfo.SoftwareImageSize}, data:0)";
                // The command must succeed twice, 1 s apart, each time within two attempts.
                SendMessageAndCheckResponse(cmd, retryCounter: 2);
                SleepForMs(1000);
                SendMessageAndCheckResponse(cmd, retryCounter: 2);
                FireMessage("Setting address space...");
                string message = $"SoftwareUpdate.SetAddressSpace(address:{firmwareInfo.StartAddress}, length:{firmwareInfo.SoftwareImageSize}, data:0)";
                SendMessageAndCheckResponse(message, timeoutMs: 13000, retryCounter: 2);
                RunProgramming(firmwareInfo, blockDelay: 10);

                VerifyChecksumAndRestart(alleZo, firmwareInfo, timeout: 2000, closePortForMs: 8000);
                SendMessageAndCheckResponse("SoftwareUpdate.MainBootSw(address:0x08000000, length:0, data:0)", retryCounter: 3);
                SleepForMs(1000);

                FireMessage("Flashing boot from loader...");
                SendMessageAndCheckResponse("SoftwareUpdate.FlashBootSwFromLoaderSw(address:0x08000000, length:0, data:0)", retryCounter: 3);
                alleZo.Close();
                FireMessage("Wait for restart...");
                SleepForMs(8000);
                this.UpdateProgress = 95;
                alleZo.Open();

                this.UpdateProgress = 100;
            }
            catch (System.Exception ex)
            {
                // Failures are reported, not rethrown, so Update returns normally. A rejected
                // command raises UpdateFailed once inside SendMessageAndCheckResponse and again
                // here.
                FireUpdateFailed(ex.Message);
            }
        }
    }

}
