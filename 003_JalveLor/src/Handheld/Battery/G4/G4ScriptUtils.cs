/*
 * Flashes firmware to G4 battery nodes over an AlleZo link and converts text and bytes to hex
 * strings. Flash copies a node's firmware into a buffer the size of its flash and cuts the buffer
 * into page-sized slices. Each slice becomes a hex string through ByteArrayToString and goes to
 * SendImageBlock, which builds a text query whose target depends on the node id and awaits the
 * device's reply. Flash stops at the first failed reply or when its timeout expires, and reports
 * progress to the caller's IFirmwareUpdate in jumps of at least ten points. ReadEhv reads a file
 * with EhvReader into the FlashParams list that Flash consumes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Handheld.Battery.G4.Service;
using JalveLor.Interfaces;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Handheld.Battery.G4
{
    public class G4ScriptUtils
    {
        private readonly ILogger _log;
        /// <summary>
        /// Both helper objects get the same logger this class uses, so their output goes wherever
        /// this class logs.
        /// </summary>
        public G4ScriptUtils(ILogger log)
        {
            _log = log;

            EhvReader = new EhvReader(_log);
            Fingerprint = new Fingerprint(_log);
        }

        public EhvReader EhvReader { get; set; }
        public Fingerprint Fingerprint { get; set; }

        /// <summary>
        /// Replaces the Fingerprint property with a fresh instance and returns it; a caller still
        /// holding the old instance keeps using it, but this class no longer refers to it.
        /// </summary>
        public Fingerprint GetNewFingerprintObject()
        {
            Fingerprint = new Fingerprint(_log);
            return Fingerprint;
        }

        /// <summary>
        /// Return a corresponding hex str from string
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [SuppressMessage("ReSharper", "InvokeAsExtensionMethod",
            Justification = "Warnaing about string extensions, but strings are not really extensions, userscript feature.")]
        public static string StringToHexString(string value)
        {
            // Each char is cast to byte, so only its low 8 bits survive: "A1" becomes 0x41 0x31
            // and then "4131", while a char above 0xFF loses its high byte.
            byte[] bytes = new byte[value.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)value[i];
            }

            return ByteArrayToString(bytes);
        }

        /// <summary>
        /// Convert array of bytes to string
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        [SuppressMessage("ReSharper", "InvokeAsExtensionMethod",
            Justification = "Warnaing about byte[] extensions, but byte[] is not really extensions, userscript feature.")]
        public static string ByteArrayToString(byte[] bytes, int offset = 0, int length = 0)
        {
            StringBuilder result = new StringBuilder();
            // The end index is length plus offset, with length 0 standing for bytes.Length; offset
            // 0 and length 0 converts the whole array, and offset 4 with length 8 converts bytes 4
            // through 11.
            for (int i = offset; i < (length == 0 ? bytes.Length : length) + offset; i++)
            {
                byte b = bytes[i];
                // Convert.ToString in base 16 gives lowercase digits without leading zeros, so
                // values up to 0xF get a "0" prefix to keep two digits per byte: 0x0A gives "0a",
                // 0xFF gives "ff".
                if (b <= 0xF)
                {
                    result.Append("0");
                }

                result.Append(Convert.ToString(b, 16));
            }

            return result.ToString();
        }

        /// <summary>
        /// Builds one write query for a hex image block and sends it; node 1 targets Mc with a
        /// 2-second timeout, node 31 targets Ble, and any other id targets Can with rx_id set to
        /// the node id, both of the latter with 20 seconds.
        /// </summary>
        private async Task<RalretraElement> SendImageBlock(AlleZo.AlleZo alleZo, byte nodeId, int subunit,
            string imageBlock, int addressOffset, CancellationToken cancel)
        {
            RalretraElement response;
            string query = "";
            int customtimeout = 2000;

            // imageBlock holds two hex digits per byte, so Length / 2 is the byte count: a
            // 256-character block (128 bytes) uses the standard command, a 258-character block
            // (129 bytes) the extended one.
            if (nodeId == 1)
            {
                // Flash the main controller (Mc)
                if ((imageBlock.Length / 2) > 128)
                {
                    query = $"Mc_EE.WriteToFlash(sub_unit_id:{subunit}, address_offset: {addressOffset},data:{imageBlock})";
                }
                else
                {
                    query = $"Mc.WriteToFlash(sub_unit_id:{subunit}, address_offset: {addressOffset},data:{imageBlock})";
                }
            }
            else if (nodeId == 31)
            {
                // Flash the Ble
                customtimeout = 20 * 1000;
                if ((imageBlock.Length / 2) > 128)
                {
                    query = "Ble.SendExtendedImageBlock(image_block:" + imageBlock + ")";
                }
                else
                {
                    query = "Ble.SendImageBlock(image_block:" + imageBlock + ")";
                }
            }
            else
            {
                // Flash one of the CAN devices.
                customtimeout = 20 * 1000;
                if ((imageBlock.Length / 2) > 128)
                {
                    query = $"Can.SendExtendedImageBlock(rx_id:{nodeId}, image_block:{imageBlock})";
                }
                else
                {
                    query = $"Can.SendImageBlock(rx_id:{nodeId}, image_block:{imageBlock})";
                }
            }

            // A blank query is answered with NoRalretraElement without contacting the device,
            // which Flash treats as a failed block.
            if (string.IsNullOrWhiteSpace(query))
            {
                _log?.Warn($"{nameof(SendImageBlock)} did not run, nodeId: {nodeId} is not supported.");
                response = new NoRalretraElement();
            }
            else
            {
                response = await alleZo
                    .SendAsync(query, cancel, customtimeout);
            }

            return response;
        }

        /// <summary>
        /// Returns true once every slice up to stopAtIndex is acknowledged with Ok, and false on
        /// the first bad reply or after timeoutMs.
        /// </summary>
        public bool Flash(
            AlleZo.AlleZo device,
            IFirmwareUpdate ralretraFimrwareUpdate,
            FlashParams node, int pageSize,
            int stopAtIndex,
            int timeoutMs = 120000)
        {
            // Bytes past the end of the firmware stay zero, so the image is padded out to
            // FlashSize; firmware longer than FlashSize runs past the buffer and throws.
            byte[] data = new byte[node.FlashSize];
            int i = 0;
            // Progress is measured against pages of the whole flash size, not of stopAtIndex:
            // FlashSize 1000 with pageSize 256 gives 4 pages.
            double pages = Math.Ceiling((double)node.FlashSize / pageSize);

            foreach (var b in node.Firmware)
            {
                data[i++] = Convert.ToByte(b);
            }

            int pagesSent = 0;
            int nextProgress = 0;
            // One token covers the whole run: it is checked before each block and also passed to
            // SendAsync, so a send in progress can be cut short too.
            CancellationTokenSource timeout = new CancellationTokenSource(timeoutMs);

            // The async loop runs on the thread pool while the caller blocks on its result, so
            // Flash is synchronous for its caller.
            return Task.Run(async () =>
            {
                // stopAtIndex bounds how much of the buffer is sent; 0 or less sends nothing and
                // returns true.
                for (int dataOffset = 0; dataOffset < stopAtIndex;)
                {
                    if (timeout.IsCancellationRequested)
                    {
                        _log?.Warn($"{nameof(Flash)} timed out after {timeoutMs} ms. ");
                        return false;
                    }

                    int dataIdx = dataOffset;

                    // The last slice is trimmed to what remains before stopAtIndex; pageSize keeps
                    // that smaller value, which only affects this final pass because the loop then
                    // ends.
                    if ((stopAtIndex - dataIdx) < pageSize)
                    {
                        pageSize = (stopAtIndex - dataIdx);
                    }

                    string imageBlock = ByteArrayToString(data, dataIdx, pageSize);
                    RalretraElement response = await SendImageBlock(device, node.NodeId, node.Subunit, imageBlock, dataOffset, timeout.Token);

                    // A NoRalretraElement or any result other than Ok ends the run with false;
                    // blocks already written stay written.
                    if (response is NoRalretraElement || response.ResponseResult != ResponseResult.Ok)
                    {
                        return false;
                    }

                    // With 4 pages the values are 25, 50, 75 and 100, each reported; with 40
                    // pages, page 1 gives 2 (reported, next 12) and page 5 gives 12, so the steps
                    // in between are skipped.
                    int progress = Convert.ToInt16(Math.Floor(100 * (++pagesSent / pages)));

                    if (progress >= nextProgress && progress <= 100)
                    {
                        ralretraFimrwareUpdate.SoftwareUpdateProgress(progress);
                        nextProgress = progress + 10;
                    }

                    // dataOffset is also the address_offset sent with Mc blocks, so each block
                    // lands at its byte position in the image.
                    dataOffset += pageSize;
                }

                return true;
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Reads the file with a new EhvReader rather than the EhvReader property and turns a
        /// failed read into an empty list, so callers can enumerate the result without a null
        /// check.
        /// </summary>
        public IEnumerable<FlashParams> ReadEhv(string filepath, byte hwGeneration)
        {
            EhvReader reader = new EhvReader(_log);

            if (!reader.G4Read(filepath, out List<FlashParams> nodes))
            {
                nodes = new List<FlashParams>();
            }

            return nodes;
        }
    }
}
