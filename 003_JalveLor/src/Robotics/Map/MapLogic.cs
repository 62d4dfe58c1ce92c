/*
 * Reads and writes the mower's GPS map by sending command strings through an IAlleZo device.
 * InitializeAsync must succeed first: HasGpsAsync, GetGpsData and SetGpsMemoryAsync throw
 * MapLogicNotInitializedException otherwise, and a NotConnected event clears the flag again.
 * GetGpsData fills MowerMap in one of two ways: from three separately downloaded layers (grass
 * blocks, guide wires, charging station), or from the raw GPS memory image read in 64-byte chunks.
 * SetGpsMemoryAsync goes the other way: it erases the memory, writes 64-byte chunks and then tells
 * the mower to load the map from flash. FilterPixelsOnLayers and SaveMapToText work only on the
 * MowerMap already held in memory.
 */
using NLog;
using System.Linq;
using JalveLor.Robotics.Map.Exceptions;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics.Map;

public class MapLogic
{
    /// <summary>
    /// Chunk size in bytes for raw GPS memory reads and writes, so a 150-byte image moves as 64, 64
    /// and 22 bytes at offsets 0, 64 and 128.
    /// </summary>
    private const int PacketSize = 64;
    /// <summary>
    /// Page size for map block downloads, so each block of MowerMap.BlockSize bytes is fetched as
    /// BlockSize / 128 pages.
    /// </summary>
    private const int PacketSizeMap = 128;

    private readonly IAlleZo _device;
    private readonly ILoginHandler _loginService;
    /// <summary>
    /// Set only by a successful InitializeAsync and cleared when the device reports NotConnected,
    /// so after a reconnect InitializeAsync has to be called again.
    /// </summary>
    private bool _isInitialized;
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    public MapLogic(IAlleZo device, ILoginHandler loginService)
    {
        _device = device;
        _loginService = loginService;
        MowerMap = new MowerMap();

        // Forwards device connection changes to the Connected and Disconnected events and resets
        // the initialized state on disconnect.
        _device.ConnectionStatusChanged += DeviceConnectionStatusChanged;
    }

    public event EventHandler? Connected;
    public event EventHandler? Disconnected;

    public MowerMap MowerMap { get; }

    /// <summary>
    /// Login in to the mower and set the IsInitialized parameter to true. All other function except Connect
    /// needs to be called after initialize
    /// </summary>
    /// <returns></returns>
    public async Task<bool> InitializeAsync()
    {
        // Uses the basic login here; the advanced login is done separately right before GPS memory
        // reads and writes.
        if (!await DoLoginAsync(false).ConfigureAwait(false))
        {
            _logger.Warn("Failed to login.");
            return false;
        }

        _isInitialized = true;

        return true;
    }

    /// <summary>
    /// Collects every non-zero cell of the chosen layers as a MapPixel, with Z set to the layer
    /// type's integer value. Returns null as soon as any cell yields null, dropping pixels already
    /// gathered, and an empty list when no layer matches.
    /// </summary>
    public ICollection<MapPixel>? FilterPixelsOnLayers(HashSet<MapLayerType> layerTypes)
    {
        ICollection<MapPixel> mapPixels = new List<MapPixel>();
        var layers = MowerMap.Layers.Where(l => layerTypes.Contains(l.Type)).ToList();
        foreach (var layer in layers)
        {
            for (var x = 0; x < layer.XLength(); x++)
            {
                for (var y = 0; y < layer.YLength(); y++)
                {
                    var val = layer.GetValue(x, y);
                    if (val == null)
                        return null;
                    if (val.Value == 0) continue;
                    mapPixels.Add(new MapPixel { X = x, Y = y, Z = (int)layer.Type, Type = layer.Type, Value = val.Value });
                }
            }
        }

        return mapPixels;
    }
    public string SaveMapToText()
    {
        // Serialises the in-memory map; a null result gives an empty string.
        var map = MowerMap.ToByteArray(MowerMap);
        if (map == null)
            return string.Empty;
        
        // Hex digits with no separators, so bytes 0A and FF become "0AFF".
        return BitConverter.ToString(map).Replace("-", string.Empty);
    }

    public async Task<bool> HasGpsAsync()
    {
        if (!_isInitialized)
        {
            throw new MapLogicNotInitializedException("Not Initialized");
        }
        
        var result = await _device.SendAsync("RealTimeData.GetGPSData()", CancellationToken.None, 300, true);

        // A gpstype of 0 means the mower reports no GPS; any other value counts as present.
        dynamic gpsType = result["gpstype"];
        if (gpsType == 0)
        {
            _logger.Warn("No GPS on this Mower");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Get all the GPS related memory and parse it into the map layers.
    /// </summary>
    /// <exception cref="MapParseException">On than unexpected response from allezo</exception>
    public async Task GetGpsData(CancellationToken token, bool readOnly)
    {
        if (!_isInitialized)
        {
            throw new MapLogicNotInitializedException("Not Initialized");
        }

        // Read-only mode builds separate grass, guide wire and charging station layers; the other
        // mode loads the raw GPS memory image as a whole.
        if (readOnly)
        {
            HashSet<MapLayer>? layers = new HashSet<MapLayer>();
            // The three downloads run one after another on the same device, and
            // GetMapFromDeviceAsync may throw MapParseException itself instead of returning null.
            MapLayer? grassLayer = await GetMapFromDeviceAsync(token).ConfigureAwait(false);
            MapLayer? wireLayer = await GetWiresFromDeviceAsync(token).ConfigureAwait(false);
            MapLayer? chargingStation = await GetChargingStationFromDeviceAsync(token).ConfigureAwait(false);

            // A null from any of the three means that part could not be read, which aborts the
            // whole load before MowerMap is touched.
            if (grassLayer == null || wireLayer == null || chargingStation == null)
            {
                throw new MapParseException("Failed to get memory from mower, see log for details.");
            }

            layers.Add(grassLayer);
            layers.Add(wireLayer);
            layers.Add(chargingStation);

            await MowerMap.LoadMapReadOnly(layers);
        }
        else
        {
            var gpsMemory = await GetGpsMemoryAsync(token).ConfigureAwait(false);
            if (gpsMemory == null)
            {
                throw new MapParseException("Failed to get memory from mower, see log for details.");
            }

            await MowerMap.LoadMap(gpsMemory);
        }
    }

    /// <summary>
    /// Saves custom map to mower
    /// </summary>
    /// <param name="data">Mapdata as byte array</param>
    /// <returns></returns>
    /// <exception cref="MapLogicNotInitializedException">If MapLogic is not initialized</exception>
    public async Task<bool> SetGpsMemoryAsync(byte[] data)
    {
        if (!_isInitialized)
        {
            throw new MapLogicNotInitializedException("Not Initialized");
        }

        // Writing needs the advanced login even after InitializeAsync.
        if (!await DoLoginAsync(true).ConfigureAwait(false))
        {
            _logger.Warn("Failed to login service.");
            return false;
        }

        // Memory is erased before any chunk is written; an exception from the erase is logged and
        // turned into false.
        try
        {
            if (!await EraseGpsMemoryAsync())
                return false;
        }
        catch (Exception e)
        {
            _logger.Error("Could not Erase memory with this exception: " + e);
            return false;
        }

        var doneBytes = 0;
        // Copies data into chunks of at most PacketSize bytes, the last one shorter: 150 bytes are
        // sent at offsets 0, 64 and 128 as 64, 64 and 22 bytes. An empty array sends nothing and
        // goes straight to the save step.
        while (doneBytes < data.Length)
        {
            var packageSize = PacketSize;

            if (data.Length - doneBytes < PacketSize)
            {
                packageSize = data.Length - doneBytes;
            }

            var byteBuffer = new byte[packageSize];
            for (var i = 0; i < packageSize; i++)
            {
                byteBuffer[i] = data[doneBytes + i];
            }

            var response = await SetGpsMemoryToDeviceAsync(_device, doneBytes, byteBuffer).ConfigureAwait(false);
            
            // A failed chunk returns false at once, so the final load-from-flash command is not
            // sent.
            if (response.ResponseResult != ResponseResult.Ok)
            {
                _logger.Error("Could not save map data to Flash memory");
                return false;
            }
            
            doneBytes += packageSize;
        }
        
        // The mower is told to load the map from flash only after every chunk has succeeded.
        return await SaveToGpsMemoryAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Runs the synchronous login handler on the thread pool and passes its result back; advanced
    /// picks LoginAdvanced, otherwise LoginService.
    /// </summary>
    private async Task<bool> DoLoginAsync(bool advanced)
    {
        var didLogin = false;
        await Task.Run(() =>
        {
            if (advanced)
            {
                didLogin = _loginService.LoginAdvanced();
            }
            else
            {
                didLogin = _loginService.LoginService();
            }
        });
        
        return didLogin;
    }

    private void DeviceConnectionStatusChanged(object? sender, AlleZoConnectionStatus e)
    {
        // Connected only raises the event, so the caller still has to initialize.
        if (e == AlleZoConnectionStatus.Connected)
        {
            Connected?.Invoke(this, EventArgs.Empty);
        }

        if (e == AlleZoConnectionStatus.NotConnected)
        {
            // Cleared before Disconnected is raised, so handlers already see the uninitialized
            // state.
            _isInitialized = false;
            Disconnected?.Invoke(this, EventArgs.Empty);
        }
    }

    private async Task<MapLayer?> GetChargingStationFromDeviceAsync(CancellationToken token)
    {
        var response = await GetChargingStationPositionFromDeviceAsync(_device, token).ConfigureAwait(false);

        if (response.ResponseResult != ResponseResult.Ok)
        {
            _logger.Warn("Failed to get postition of charging station");
            return null;
        }

        // The reported position is used directly as cell indices, marking a single cell with 1 on
        // an otherwise empty layer.
        dynamic xPos = response["xpos"];
        dynamic yPos = response["ypos"];

        MapLayer chargingstationLayer = new MapLayer(MowerMap.MapWidthAndHeight)
        {
            Type = MapLayerType.ChargingStation
        };
        var cells = chargingstationLayer.Cells;
        cells[xPos, yPos] = 1;

        return chargingstationLayer;
    }

    /// <summary>
    /// Downloads the grass map block by block. The structure call tells whether any blocks are
    /// used, the block list gives where each block sits, and each block's bytes arrive in pages
    /// copied into a fresh layer. A failed structure or block list call throws MapParseException,
    /// while zero used blocks or a missing list returns null.
    /// </summary>
    private async Task<MapLayer?> GetMapFromDeviceAsync(CancellationToken token)
    {
        var response = await GetMapStructureFromDeviceAsync(_device, token).ConfigureAwait(false);
        if (response.ResponseResult != ResponseResult.Ok)
        {
            _logger.Warn("Failed to get GPSMapStructure");
            throw new MapParseException("Failed to get map structure from mower");
        }
        
        dynamic blocks = response["usedblocks"];

        if (blocks == 0)
        {
            _logger.Error("There is no map on this mower");
            return null;
        }

        MapLayer grassLayer = new MapLayer(MowerMap.MapWidthAndHeight) { Type = MapLayerType.Grass };
        var mapBlockListResponse = await GetMapBlockListFromDeviceAsync(_device, token).ConfigureAwait(false);
        if (mapBlockListResponse.ResponseResult != ResponseResult.Ok)
        {
            throw new MapParseException(
                $"Failed to get MapBlockList, ResponseResult: {mapBlockListResponse.ResponseResult}");
        }

        byte[]? blockListBytes = mapBlockListResponse["blocklist"] as byte[];
        if (blockListBytes == null)
        {
            _logger.Error("blocklist was null");
            return null;
        }

        // Reads the byte list as 16-bit block positions in the machine's byte order, two bytes per
        // entry.
        var blockList = new ushort[blockListBytes.Length / 2];
        Buffer.BlockCopy(blockListBytes, 0, blockList, 0, blockListBytes.Length);

        // The budget of five retries is counted across the whole download and not reset per page,
        // so later pages get fewer retries once earlier ones have used some.
        var attempts = 0;
        for (var blockIndex = 0; blockIndex < blockList.Length; blockIndex++)
        {
            byte[] blockData = new byte[MowerMap.BlockSize];

            // For example, a BlockSize of 256 gives two pages, at offsets 0 and 128.
            var numberOfPages = MowerMap.BlockSize/PacketSizeMap;
            for (var pageIndex = 0; pageIndex < numberOfPages; pageIndex++)
            {
                var responseMapBlock = await _device.SendAsync($"GPSMapCommands.GetGPSMapBlockData(index:{blockIndex}, offset:{pageIndex * PacketSizeMap}, size:{PacketSizeMap})", token, 300, false).ConfigureAwait(false);

                // Resends the same page request, logging a warning after each retry.
                while (responseMapBlock.ResponseResult != ResponseResult.Ok && attempts < 5)
                {
                    responseMapBlock = await _device.SendAsync($"GPSMapCommands.GetGPSMapBlockData(index:{blockIndex}, offset:{pageIndex * PacketSizeMap}, size:{PacketSizeMap})", token, 300, false).ConfigureAwait(false);
                    _logger.Warn($"Failed to get GPSMapBlockData from index {blockIndex}, ResponseResult: {responseMapBlock.ResponseResult}");
                    attempts++;
                }

                if (responseMapBlock.ResponseResult != ResponseResult.Ok)
                {
                    throw new MapParseException(
                        $"Failed to get GPSMapBlockData from index {blockIndex}, ResponseResult: {responseMapBlock.ResponseResult}");
                }

                dynamic blockDataPack = responseMapBlock["blockdata"];
                byte[] data = blockDataPack;

                for (var j = 0; j < data.Length; j++)
                {
                    // Each page's bytes go to that page's offset inside the block buffer.
                    var index = pageIndex * PacketSizeMap + j;
                    blockData[index] = data[j];
                }
            }

            // blockIndex selects both the device block fetched above and the blockList entry that
            // gives its position on the map.
            SetValuesFromBlock(MowerMap.MapWidthAndHeight, blockList, blockIndex, blockData, grassLayer);
        }

        // Called once every block has widened the outer points through SetValuesFromBlock.
        MowerMap.SetCenterOfMap();

        return grassLayer;
    }

    /// <summary>
    /// Builds the guide wire layer. The wire list holds one byte per wire, read as that wire's
    /// number of points, and each point is fetched separately. Any failed point request returns
    /// null for the whole layer.
    /// </summary>
    private async Task<MapLayer?> GetWiresFromDeviceAsync(CancellationToken token)
    {
        var response = await GetWireListFromDeviceAsync(_device, token).ConfigureAwait(false);
        if (response.ResponseResult != ResponseResult.Ok)
        {
            _logger.Warn("Failed to get Wire List");
            return null;
        }

        object wireListObject = response["data"];
        
        if (wireListObject is not byte[] wireList)
        {
            _logger.Error("data in response was null");
            return null;
        }

        MapLayer wireLayer = new MapLayer(MowerMap.MapWidthAndHeight) { Type = MapLayerType.GuideWire };
        for (var i = 0; i < wireList.Length; i++)
        {
            if (!await GetWireDataFromDeviceAsync(wireList, i, wireLayer, token).ConfigureAwait(false)) 
                return null;
        }

        return wireLayer;
    }

    /// <summary>
    /// Fetches up to wireList[i] points of wire i, one point per request, setting each point's cell
    /// to 1. An empty response ends this wire early but still counts as success; only a failed
    /// response returns false.
    /// </summary>
    private async Task<bool> GetWireDataFromDeviceAsync(byte[] wireList, int i, MapLayer wireLayer, CancellationToken token)
    {
        for (var j = 0; j < wireList[i]; j++)
        {
            RalretraElement response = await GetWireDataFromDeviceAsync(_device, i, j, token).ConfigureAwait(false);
            if (response.ResponseResult != ResponseResult.Ok)
            {
                _logger.Warn($"Failed to get Wire Data for wire: {i}");
                return false;
            }

            byte[]? wireData = response["data"] as byte[];

            if (wireData is not { Length: > 0 })
            {
                break;
            }
            
            // The first four bytes hold x and y as 16-bit values in the machine's byte order.
            var x = BitConverter.ToUInt16(wireData, 0);
            var y = BitConverter.ToUInt16(wireData, 2);
            
            // Points with a coordinate of 0 or 0x100 are skipped and not drawn.
            if (x == 0 || x == 0x100)
                continue;
            
            if (y == 0 || y == 0x100) continue;
            
            wireLayer.Cells[x, y] = 1;
        }
        return true;
    }

    /// <summary>
    /// Places one square block on the grass layer. The block side is the square root of BlockSize,
    /// and the list entry is a block number counted row by row across the map. With BlockSize 256
    /// (side 16) and map width 512, a row holds 32 blocks, so entry 33 starts at blockRowStart 16
    /// and blockColStart 16, and byte n lands at x = n % 16 + 16, y = n / 16 + 16.
    /// </summary>
    private void SetValuesFromBlock(int mapWidth, ushort[] blockList, int blockIndex, byte[] blockData, MapLayer grassLayer)
    {
        var blocksInMapRow = mapWidth / (int)Math.Sqrt(MowerMap.BlockSize);
        int blockRowStart = (blockList[blockIndex] % blocksInMapRow) * (int)Math.Sqrt(MowerMap.BlockSize);
        int blockColStart = (blockList[blockIndex] / blocksInMapRow) * (int)Math.Sqrt(MowerMap.BlockSize);

        for (var n = 0; n < blockData.Length; n++)
        {
            var x = (n % (int)Math.Sqrt(MowerMap.BlockSize)) + blockRowStart;
            var y = (n / (int)Math.Sqrt(MowerMap.BlockSize)) + blockColStart;

            grassLayer.Cells[x, y] = blockData[n];
            // Every written cell widens the map's tracked outer extent, whether its value is zero
            // or not.
            MowerMap.SetOuterPoints(x, y);
        }
    }

    /// <summary>
    /// Needs the advanced login, then reads the reported size and downloads that many bytes,
    /// returning null on any failure. A reported size of 0 gives an empty array.
    /// </summary>
    private async Task<byte[]?> GetGpsMemoryAsync(CancellationToken token)
    {
        if (!await DoLoginAsync(true).ConfigureAwait(false))
        {
            _logger.Warn("Failed to login service.");
            return null;
        }

        var resultGpsMemorySize = await GetGpsMemorySizeFromDeviceAsync(_device, token).ConfigureAwait(false);
        if (resultGpsMemorySize.ResponseResult != ResponseResult.Ok)
        {
            _logger.Warn("Failed to get gps memory size ");
            return null;
        }

        var memorySize = (int)resultGpsMemorySize["size"];
        var mapData = new byte[memorySize];

        var doneBytes = 0;

        return !await RequestGpsMemoryAsync(doneBytes, memorySize, mapData, token).ConfigureAwait(false) ? null : mapData;
    }

    /// <summary>
    /// Fills mapData from doneBytes up to memorySize in PacketSize chunks, with five retries shared
    /// across all chunks. Returns false at the first chunk that still fails, leaving mapData partly
    /// filled.
    /// </summary>
    private async Task<bool> RequestGpsMemoryAsync(int doneBytes, int memorySize, byte[] mapData, CancellationToken token)
    {
        var attempts = 0;
        while (doneBytes < memorySize)
        {
            var packetSize = PacketSize;
            if (memorySize - doneBytes < PacketSize)
            {
                packetSize = memorySize - doneBytes;
            }
            RalretraElement response = await GetGpsMemoryFromDeviceAsync(_device, doneBytes, packetSize, token).ConfigureAwait(false);

            while (response.ResponseResult != ResponseResult.Ok && attempts < 5)
            {
                response = await GetGpsMemoryFromDeviceAsync(_device, doneBytes, packetSize, token).ConfigureAwait(false);
                _logger.Warn($"Failed to get gps memory at: {doneBytes} bytes.");
                attempts++;
            }

            if (response.ResponseResult != ResponseResult.Ok)
            {
                return false;
            }

            dynamic responseDataDynamic = response["data"];
            for (var i = 0; i < packetSize; i++)
            {
                // Takes the first packetSize bytes of each response into their place in the image.
                mapData[doneBytes + i] = responseDataDynamic[i];
            }

            doneBytes += packetSize;
        }
        
        return true;
    }

    private async Task<bool> EraseGpsMemoryAsync()
    {
        // Only an Ok response counts as a successful erase.
        var resultEraseGpsMemory = await EraseGpsMemoryFromDeviceAsync(_device).ConfigureAwait(false);

        if (resultEraseGpsMemory.ResponseResult == ResponseResult.Ok)
            return true;

        _logger.Error("Could not erese GPS memory");
        return false;
    }

    /// <summary>
    /// Each helper below sends one command string and returns the raw response, and callers check
    /// ResponseResult themselves.
    /// </summary>
    private async Task<RalretraElement> GetMapBlockListFromDeviceAsync(IAlleZo alleZo, CancellationToken token)
    {
        var response = await alleZo.SendAsync($"GPSMapCommands.GetMapBlockList()", token, 2000, false).ConfigureAwait(false);

        return response;
    }

    private async Task<RalretraElement> GetMapStructureFromDeviceAsync(IAlleZo alleZo, CancellationToken token)
    {
        var response = await alleZo.SendAsync($"GPSMapCommands.GetGPSMapStructure()", token, 2000, false).ConfigureAwait(false);

        return response;
    }

    private async Task<RalretraElement> GetGpsMemoryFromDeviceAsync(IAlleZo alleZo, int doneBytes, int packetSize, CancellationToken token)
    {
        var response = await alleZo.SendAsync($"GPSMapCommands.GetGpsMemoryGet(offset:{doneBytes}, size:{packetSize})", token, 10000, true).ConfigureAwait(false);

        return response;
    }

    private async Task<RalretraElement> GetWireListFromDeviceAsync(IAlleZo alleZo, CancellationToken token)
    {
        var response = await alleZo.SendAsync($"GPSMapCommands.GetGPSWireList()", token, 2000, false).ConfigureAwait(false);

        return response;
    }

    /// <summary>
    /// i selects the wire and j the point offset; size is fixed at 1, so each call returns one
    /// point.
    /// </summary>
    private async Task<RalretraElement> GetWireDataFromDeviceAsync(IAlleZo alleZo, int i, int j,
        CancellationToken token)
    {
        var response = await alleZo
            .SendAsync($"GPSMapCommands.GetGPSWireData(loopwire:{i}, offset:{j}, size:{1})", token, 2000, false).ConfigureAwait(false);

        return response;
    }

    private async Task<RalretraElement> GetChargingStationPositionFromDeviceAsync(IAlleZo alleZo, CancellationToken token)
    {
        var response = await alleZo.SendAsync($"GPSMapCommands.GetReadGPSMapCSPosition()", token, 2000, false).ConfigureAwait(false);

        return response;
    }

    private async Task<RalretraElement> GetGpsMemorySizeFromDeviceAsync(IAlleZo alleZo, CancellationToken token)
    {
        var response = await alleZo.SendAsync("GPSMapCommands.GetGPSMemorySize()", token, 300, true).ConfigureAwait(false);

        return response;
    }

    private async Task<RalretraElement> EraseGpsMemoryFromDeviceAsync(IAlleZo alleZo)
    {
        var response = await alleZo.SendAsync($"GPSMapCommands.SetReadGPSEraseMemory()",CancellationToken.None, 300, true).ConfigureAwait(false);

        return response;
    }

    /// <summary>
    /// Sends the chunk as an uppercase hex string with an unsigned byte offset, so bytes 01 02 at
    /// offset 64 become offset:64, data:0102. A negative offset would make Convert.ToUInt32 throw
    /// OverflowException.
    /// </summary>
    private async Task<RalretraElement> SetGpsMemoryToDeviceAsync(IAlleZo alleZo, int doneBytes, byte[] byteBuffer)
    {
        var hexString = BitConverter.ToString(byteBuffer).Replace("-", string.Empty);
        var doneBytesConvert = Convert.ToUInt32(doneBytes);

        var response = await alleZo.SendAsync($"GPSMapCommands.SetGPSMemoryGet(offset:{doneBytesConvert}, data:{hexString})",CancellationToken.None, 300, true).ConfigureAwait(false);

        return response;
    }

    /// <summary>
    /// Tells the mower to load the written map from flash and returns false when the response is
    /// not Ok.
    /// </summary>
    private async Task<bool> SaveToGpsMemoryAsync()
    {
        var resultSaveGpsMemory = await SaveGpsMemoryToDeviceAsync(_device).ConfigureAwait(false);
        if (resultSaveGpsMemory.ResponseResult == ResponseResult.Ok)
            return true;

        _logger.Error("Could not save map data to GPS memory");
        return false;
    }

    private async Task<RalretraElement> SaveGpsMemoryToDeviceAsync(IAlleZo alleZo)
    {
        var response = await alleZo.SendAsync($"GPSMapCommands.SetReadGPSMapFromFlash()",CancellationToken.None, 300, true).ConfigureAwait(false);

        return response;
    }
}
