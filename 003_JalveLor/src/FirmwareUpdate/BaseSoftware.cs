/*
 * Base class for a device firmware update. Update resets progress and stores the link. Derived
 * classes then call UpdateFirmwareInfo to lay out the image, send protocol commands through
 * SendMessageAndCheckResponse, push each block with RunProgramming, and finish with a
 * verify-and-restart that closes and reopens the link. A rejected command raises UpdateFailed and
 * throws, which stops the remaining steps.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using JalveLor.Exceptions;
using JalveLor.AlleZo;

namespace JalveLor.FirmwareUpdate
{
    public class BaseSoftware : ISoftware
    {
        /// <summary>
        /// Set only by Update and used by SendMessageAndCheckResponse, so Update must run before
        /// that helper.
        /// </summary>
        private IAlleZo _alleZo;

        public event EventHandler<int> Progress;
        public event EventHandler<string> Message;
        public event EventHandler<string> UpdateFailed;

        private int _updateProgress;

        /// <summary>
        /// The setter raises Progress only when the value changes.
        /// </summary>
        public int UpdateProgress
        {
            get => _updateProgress;
            set
            {
                if (value != _updateProgress)
                {
                    _updateProgress = value;
                    FireProgress(_updateProgress);
                }
            }
        }

        public virtual void Update(FirmwareInfo firmwareInfo, IAlleZo alleZo)
        {
            this.UpdateProgress = 0;
            _alleZo = alleZo;
            FireMessage("Software update started, please do not disconnect or tamper with the device.");
        }

        protected void SleepForMs(int ms)
        {
            Task.Delay(ms).Wait();
        }

        /// <summary>
        /// retryCounter is the total number of sends, because the loop decrements before testing: 3
        /// allows three attempts, while 1 or 0 allows one. The method returns on the first Ok
        /// reply.
        /// </summary>
        protected void SendMessageAndCheckResponse(string message, int timeoutMs = 4000, int retryCounter = 2)
        {
            RalretraParser.RalretraElement responseElement;
            do
            {
                responseElement = _alleZo.Send(message, timeoutMs);
                if (responseElement.ResponseResult == RalretraParser.ResponseResult.Ok)
                    return;
            } while (--retryCounter > 0);

            FireUpdateFailed($"Software update failed! Response result: {responseElement.ResponseResult}");
            throw new InvalidOperationException($"Software update failed! Response result: {responseElement.ResponseResult}");
        }

        protected void VerifyChecksumAndRestartLoader(IAlleZo alleZo, FirmwareInfo firmwareInfo, bool verifyAndRestart)
        {
            FireMessage("Flashing boot from loader...");
            // Retry for a few times!
            for (int retryCounter = 0; retryCounter < 3; retryCounter++)
            {
                // Up to three attempts, pausing 1500 ms after each non-Ok reply; running out of
                // attempts neither throws nor raises UpdateFailed.
                RalretraParser.RalretraElement response = alleZo.Send("SoftwareUpdate.FlashBootSwFromLoaderSw(address:0x08000000, length:0, data:0)", 2000);
                if (response.ResponseResult == RalretraParser.ResponseResult.Ok)
                {
                    break;
                }
                SleepForMs(1500);
            }

            if (verifyAndRestart)
            {
                // Sent twice, 500 ms apart, and neither reply is checked.
                alleZo.Send("SoftwareUpdate.VerifyChSumAndRestart(address:0x08000000, length:0, chsum:0)", 2000);
                SleepForMs(500);
                alleZo.Send("SoftwareUpdate.VerifyChSumAndRestart(address:0x08000000, length:0, chsum:0)", 2000);
            }
        }

        /// <summary>
        /// Order matters: FillEmptySpace must widen the blocks before CalculateChecksum sums their
        /// PayloadSize bytes, and PatchCheckSum runs last so its four bytes stay out of the sum.
        /// CalculateChecksum adds onto Checksum and SplitIntoBlocks appends blocks, so a
        /// FirmwareInfo should go through this only once.
        /// </summary>
        protected virtual void UpdateFirmwareInfo(FirmwareInfo firmwareInfo)
        {
            const uint FIRMWARE_BLOCK_SIZE = 240;
            firmwareInfo.SplitIntoBlocks(FIRMWARE_BLOCK_SIZE);
            firmwareInfo.PatchMemory(FIRMWARE_BLOCK_SIZE);
            firmwareInfo.FillEmptySpace(FIRMWARE_BLOCK_SIZE);
            firmwareInfo.CalculateChecksum();
            firmwareInfo.PatchCheckSum(FIRMWARE_BLOCK_SIZE);
        }

        protected void RunProgramming(FirmwareInfo firmwareInfo, int blockDelay = 0)
        {
            FireMessage("Programming device");

            // Programming spans 0 to 90 percent: with 4 blocks the step is 22.5, and progress
            // reads 22, 45, 67 and 90 as each block starts.
            double step = (double)90 / firmwareInfo.Blocks.Count();
            int counter = 1;
            foreach (var block in firmwareInfo.Blocks)
            {
                this.UpdateProgress = (int)(step * counter);
                counter++;
                // Sends the first PayloadSize bytes as uppercase hex, with the address in decimal,
                // and allows three attempts per block.
                string data = ByteArrayToString(block.Payload, block.PayloadSize);
                SendMessageAndCheckResponse($"SoftwareUpdate.ProgramData(address:{block.Address}, length:{block.PayloadSize}, data:{data})", 4000, 3);

                if (blockDelay > 0)
                {
                    SleepForMs(blockDelay);
                }
            }
        }

        protected void FlashBootFromLoader(IAlleZo alleZo)
        {
            alleZo.Close();
            FireMessage("Wait for restart...");
            // Waits 8 s with the link closed, then 1 s after reopening, before requesting the boot
            // software.
            SleepForMs(8000);
            alleZo.Open();
            SleepForMs(1000);

            SendMessageAndCheckResponse("SoftwareUpdate.MainBootSw(address:0x08000000, length:0, data:0)", 4000, 3);
            SleepForMs(1000);

            FireMessage("Flashing boot from loader...");
            SendMessageAndCheckResponse($"SoftwareUpdate.FlashBootSwFromLoaderSw(address:0x08000000, length:0, data:0)", 4000, 3);
        }

        protected void VerifyChecksumAndRestart(IAlleZo alleZo, FirmwareInfo firmwareInfo, int timeout = 2000, int closePortForMs = 2000)
        {
            SleepForMs(1000);
            FireMessage("Issued verify and restart commmand");

            // The link is closed for closePortForMs and reopened only after the verify succeeds; a
            // failure throws with the link still open.
            SendMessageAndCheckResponse($"SoftwareUpdate.VerifyChSumAndRestart(address:{firmwareInfo.StartAddress}, length:{firmwareInfo.FirstAddressAfterEnd}, chsum:{firmwareInfo.Checksum})", timeout, 2);
            alleZo.Close();
            SleepForMs(closePortForMs);
            alleZo.Open();
        }

        protected void FireMessage(string e) => Message?.Invoke(this, e);

        protected virtual void FireUpdateFailed(string e) => UpdateFailed?.Invoke(this, e);

        private string ByteArrayToString(byte[] data, int dataLength)
        {
            // Bytes 0x0A and 0xFF give "0AFF"; bytes beyond dataLength are ignored.
            var hex = new StringBuilder(dataLength * 2);
            for (int i = 0; i < dataLength; i++)
            {
                hex.AppendFormat("{0:X2}", data[i]);
            }

            return hex.ToString();
        }

        private void FireProgress(int e) => Progress?.Invoke(this, e);
    }
}
