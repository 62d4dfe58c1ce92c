/*
 * Updates the main software: announce the image twice, set the address space with a 13 s timeout,
 * program every block without delay, then verify and restart with default timings.
 */
using JalveLor.AlleZo;

namespace JalveLor.FirmwareUpdate
{
    internal class MainSoftware : BaseSoftware
    {
        public override void Update(FirmwareInfo firmwareInfo, IAlleZo alleZo)
        {
            try
            {
                base.Update(firmwareInfo, alleZo);

                UpdateFirmwareInfo(firmwareInfo);
                // The length is SoftwareImageSize, which includes the four checksum bytes.
                string cmd = $"SoftwareUpdate.MainSW(address:{firmwareInfo.StartAddress}, length:{firmwareInfo.SoftwareImageSize}, data:0)";
                SendMessageAndCheckResponse(cmd, retryCounter: 2);
                SleepForMs(1000);
                SendMessageAndCheckResponse(cmd, retryCounter: 2);

                FireMessage("Software update: setting address space...");
                string message = $"SoftwareUpdate.SetAddressSpace(address:{firmwareInfo.StartAddress}, length:{firmwareInfo.SoftwareImageSize}, data:0)";
                SendMessageAndCheckResponse(message, timeoutMs: 13000, retryCounter: 2);
                RunProgramming(firmwareInfo);
                VerifyChecksumAndRestart(alleZo, firmwareInfo);

                this.UpdateProgress = 100;
            }
            catch (System.Exception ex)
            {
                // Any exception becomes an UpdateFailed event instead of propagating out of
                // Update.
                FireUpdateFailed(ex.Message);
            }
        }
    }
}
