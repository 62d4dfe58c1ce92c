/*
 * Updates the MMI software: announce the image, wait 3 s and announce again, set the address space
 * with a 13 s timeout, program the blocks without delay and verify with default timings.
 */
using JalveLor.AlleZo;

namespace JalveLor.FirmwareUpdate
{
    internal class MmiSoftware : BaseSoftware
    {
        public override void Update(FirmwareInfo firmwareInfo, IAlleZo alleZo)
        {
            try
            {
                base.Update(firmwareInfo, alleZo);

                UpdateFirmwareInfo(firmwareInfo);
                string cmd = $"SoftwareUpdate.MmiSw(address:{firmwareInfo.StartAddress}, length:{firmwareInfo.SoftwareImageSize}, data:0)";
                SendMessageAndCheckResponse(cmd, retryCounter: 2);

                // The first time we try, the MMI will put all the buttons disabled so we can't reach the update mode
                FireMessage("Waiting 3 sec for HMI to enable software update...");
                SleepForMs(3000);
                SendMessageAndCheckResponse(cmd, retryCounter: 2);

                FireMessage("Software update: setting address space...");
                string message = $"SoftwareUpdate.SetAddressSpace(address:{firmwareInfo.StartAddress}, length:{firmwareInfo.SoftwareImageSize}, data:0)";
                SendMessageAndCheckResponse(message, timeoutMs: 13000, retryCounter: 2);
                // Progress rises to 90 during programming and jumps to 100 only after verify
                // succeeds.
                RunProgramming(firmwareInfo);
                VerifyChecksumAndRestart(alleZo, firmwareInfo);

                this.UpdateProgress = 100;
            }
            catch (System.Exception ex)
            {
                // Failures are reported rather than rethrown; for a rejected command, UpdateFailed
                // fires both from SendMessageAndCheckResponse and here.
                FireUpdateFailed(ex.Message);
            }
        }
    }
}
