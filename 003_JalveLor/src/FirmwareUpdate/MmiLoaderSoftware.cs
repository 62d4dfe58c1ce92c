/*
 * Updates the MMI loader: the MMI announcement twice with a 3 s gap, then the address space and
 * programming with a 10 ms pause per block. After verify and restart, it sends the MMI boot
 * command and a loader flash with an unchecked double verify.
 */
using JalveLor.AlleZo;

namespace JalveLor.FirmwareUpdate
{
    internal class MmiLoaderSoftware : BaseSoftware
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

                FireMessage("Setting address space...");
                string message = $"SoftwareUpdate.SetAddressSpace(address:{firmwareInfo.StartAddress}, length:{firmwareInfo.SoftwareImageSize}, data:0)";
                SendMessageAndCheckResponse(message, timeoutMs: 13000, retryCounter: 2);

                RunProgramming(firmwareInfo, blockDelay: 10);
                VerifyChecksumAndRestart(alleZo, firmwareInfo);

                SleepForMs(1000);
                // Up to three attempts with a 2000 ms timeout. This command throws on failure,
                // unlike the loader flash that follows.
                SendMessageAndCheckResponse("SoftwareUpdate.MmiBootSw(address:0, length:0, data:0)", timeoutMs: 2000, retryCounter: 3);
                VerifyChecksumAndRestartLoader(alleZo, firmwareInfo, verifyAndRestart: true);

                this.UpdateProgress = 100;
            }
            catch (System.Exception ex)
            {
                // Exceptions end here as an UpdateFailed event, so Update returns normally.
                FireUpdateFailed(ex.Message);
            }
        }
    }
}
