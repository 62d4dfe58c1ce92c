/*
 * Prepares Intel hex firmware for page-by-page flashing and formats bytes as hex text. ScriptUtils
 * opens a hex file into an IntelHexFileHandle and turns its reader's pages into a FlashHandle,
 * which hands out one BinPage at a time. MoveToNextPage must be called before PageNumber, Crc or
 * HexData describe a real page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using JalveLor.Handheld.Petrol.Ehv;
using System.IO;
using NLog;

namespace JalveLor.Handheld.Petrol
{

    public class FlashHandle
    {
        private readonly Queue<BinPage> _pages;
        private BinPage _currentPage;
        /// <summary>
        /// Stays at -1 until the first page is taken, which makes PageNumber read 0xFFFF.
        /// </summary>
        private int _position = -1;
        /// <summary>
        /// Starts at 1, so Progress is above 0 before any page is taken: with 4 pages it reads 25,
        /// then 50 after the first MoveToNextPage.
        /// </summary>
        private int _readCount = 1;

        public FlashHandle(IEnumerable<BinPage> source, byte pageSize, int unitId)
        {
            _pages = new Queue<BinPage>(source);
            PageSize = pageSize;
            // Computed once from the starting page count; it does not shrink as pages are
            // dequeued.
            Size = PageSize * _pages.Count;
            UnitId = unitId;
        }

        public int Progress => (int)((float)_readCount / ((float)Size / (float)PageSize) * 100);

        public bool MoveToNextPage()
        {
            if (_pages.Count > 0)
            {
                _currentPage = _pages.Dequeue();
                _position = _currentPage.Number;
                ++_readCount;
                return true;
            }
            return false;
        }

        public bool HasData => _pages.Count > 0;

        /// <summary>
        /// Number of the current page.
        /// Note: Reversed.
        /// </summary>
        public UInt16 PageNumber => BitConverter.ToUInt16(BitConverter.GetBytes((UInt16)_position).Reverse().ToArray(), 0);

        public int Size { get; }

        /// <summary>
        /// Returns 0 while no page has been taken.
        /// </summary>
        public int Crc => _currentPage?.Checksum ?? 0;

        /// <summary>
        /// Data for the current page as a hex string.
        /// </summary>
        public string HexData => _currentPage != null ? ScriptUtils.ByteArrayToString(_currentPage.Data.ToArray()) : string.Empty;

        public byte PageSize { get; private set; }

        public int UnitId { get; private set; }
    }

    public class ScriptUtils : IHandHeldUtils
    {
        private readonly ILogger _log;

        public ScriptUtils(ILogger log)
        {
            _log = log;
        }

        public static string StringToHexString(string value)
        {
            var bytes = new byte[value.Length];
            // Each char is cut to its low 8 bits, so "AB" gives "4142".
            for (int i = 0; i < bytes.Length; ++i)
            {
                bytes[i] = (byte)value[i];
            }
            return ByteArrayToString(bytes);
        }

        public static string ByteArrayToString(byte[] bytes)
        {
            var hex = new StringBuilder();
            foreach (var b in bytes)
            {
                // Pads values below 0x10 to two digits; Convert.ToString gives lowercase, so 0x0A
                // becomes "0a".
                if (b <= 0xf)
                {
                    hex.Append("0");
                }
                hex.Append(Convert.ToString(b, 16));
            }
            return hex.ToString();
        }

        public FlashHandle CreateFlashHandle(IntelHexFileHandle handle, byte pageSize, int unitId)
        {
            // A page size of 0 gives no handle, so callers must check for null.
            if (pageSize == 0)
                return null;

            return new FlashHandle(handle.Reader.ToBinPages((PageSize)pageSize, unitId), pageSize, unitId);
        }

        public IntelHexFileHandle OpenHexFile(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                // An empty or blank path returns a failed handle instead of throwing.
                return new IntelHexFileHandle(null, null, Ehv.ReturnMessage.Fail(Ehv.ErrorType.FlashFilePathIsEmpty), null);
            }
            try
            {
                var filename = System.IO.Path.GetFileName(path);
                var stream = File.OpenRead(path);
                var reader = new IntelHexFileReader(stream, _log);
                var returnMessage = reader.Read();
                // The handle receives the stream's Close method so it can release the file.
                return new IntelHexFileHandle(filename, reader, returnMessage, stream.Close);
            }
            catch (Exception e)
            {
                // Any failure while opening or reading is logged and returned as a failed handle.
                _log.Error(e);
                return new IntelHexFileHandle(null, null, Ehv.ReturnMessage.Fail(Ehv.ErrorType.Exception), null);
            }
        }
    }
}
