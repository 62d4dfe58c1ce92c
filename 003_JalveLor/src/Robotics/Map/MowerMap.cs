/*
 * Parses a mower memory image, laid out as the field table in LoadByteArrayInfo describes, into
 * 512x512 cell layers, and writes an edited grass layer back into the same image. LoadMap builds
 * the field table and checks the version byte. It then builds the grass layer from 16x16-cell
 * blocks placed by a slot table, derives wire, prioritized-point, charging-station, least-mowed
 * and paint layers, and reads a list of field values for display. AddPaintedPixel edits the paint
 * layer, SaveDrawing copies it into grass, and ToByteArray repacks the non-empty grass blocks into
 * the loaded buffer and recomputes its XOR checksum. LoadMapReadOnly takes prebuilt layers and
 * turns off AddPaintedPixel, SaveDrawing and ToByteArray.
 */
using NLog;
using JalveLor.Robotics.Map.Exceptions;

namespace JalveLor.Robotics.Map;

public class MowerMap
{
    /// <summary>
    /// The garden is 1024 blocks of 256 cells each, which the code treats as a 32x32 grid of
    /// 16x16-cell blocks.
    /// </summary>
    private static readonly int _gardenSize = 1024;
    private static readonly int _blockSize = 256;
    /// <summary>
    /// sqrt(1024) * sqrt(256) = 32 * 16 = 512 cells per side; every layer built here uses this
    /// size.
    /// </summary>
    private static readonly int _mapWidthAndHeight = Convert.ToInt32(Math.Sqrt(_gardenSize) * Math.Sqrt(_blockSize));
    
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    
    /// <summary>
    /// LoadMap stores the caller's array itself, not a copy, so ToByteArray writes into that same
    /// array and returns it.
    /// </summary>
    private byte[] _originalByteArray;
    /// <summary>
    /// Offset, length and unit size of each field in the image; ResetMapValues clears it so each
    /// LoadMap holds exactly one copy of the table.
    /// </summary>
    private List<ByteArrayInfo> _byteArrayInfo = new List<ByteArrayInfo>();
    private List<MapInformationItem> _mapInformation = new List<MapInformationItem>();
    /// <summary>
    /// Number of block slots, taken from the BlockPositions region during load (96 bytes / 2 = 48);
    /// stays 0 until a LoadMap reaches GetBlockPositions.
    /// </summary>
    private int _maxBlocks;

    private HashSet<MapLayer> _layers = new HashSet<MapLayer>();

    /// <summary>
    /// Set by LoadMapReadOnly and cleared only at the end of a successful LoadMap; guards
    /// ToByteArray, AddPaintedPixel and SaveDrawing.
    /// </summary>
    private bool _readonly;
    
    public MowerMap()
    {
        // Puts the bounding-box properties at their sentinel extremes so the first SetOuterPoints
        // call replaces all four.
        ResetMapValues();
    }
    
    public int CenterOfMapX { get; private set; }
    public int CenterOfMapY { get; private set; }
    /// <summary>
    /// Y grows downward here: HighestPointOfMap tracks the smallest y seen and LowestPointOfMap the
    /// largest.
    /// </summary>
    public int HighestPointOfMap { get; private set; }
    public int LowestPointOfMap { get; private set; }
    public int MostLeftPointOfMap { get; private set; }
    public int MostRightPointOfMap { get; private set; }   
    public int MapWidthAndHeight => _mapWidthAndHeight;
    public int GardenSize => _gardenSize;
    public int BlockSize => _blockSize;
    public HashSet<MapLayer> Layers => _layers;
    public List<MapInformationItem> MapInformation => _mapInformation;
    
    public byte? GetValueFromLayer(int x, int y, MapLayerType layerType)
    {
        // Takes the first layer of the requested type; returns null when the set has no such
        // layer.
        var layer = Layers.FirstOrDefault(l => l.Type == layerType);
        return layer?.GetValue(x, y);
    }
    
    /// <summary>
    /// Replaces the layer set with the caller's set as given and leaves the buffer, field table and
    /// bounding box from any earlier load untouched.
    /// </summary>
    public Task LoadMapReadOnly(HashSet<MapLayer> layers)
    {
        _layers = layers;
        _readonly = true;
        return Task.FromResult(true);
    }
    
    
    /// <summary>
    /// Steps must run in this order: the field table is needed to find the version byte, and the
    /// grass layer must exist before CreateLayers builds the paint copy.
    /// </summary>
    public Task LoadMap(byte[] byteArray)
    {
        try
        {
            // Clears layers and the field table first; otherwise LoadByteArrayInfo would append a
            // second copy of every entry.
            ResetMapValues();

            _originalByteArray = byteArray;
            
            LoadByteArrayInfo();

            var versionOfMemoryStructure = _byteArrayInfo.First(i => i.Type == ByteArrayInfoItemType.VersionOfMemoryStructure);
            var version = GetRangeOfByteArray(byteArray, versionOfMemoryStructure.Offset, versionOfMemoryStructure.Size).First();
            
            // Only memory-structure version 10 is accepted; the layout table below describes that
            // version.
            if(version != 10)
            {
                _logger.Error($"Wrong version of memory structure, supported version is 10 your version: {version}.");
                throw new MapParseException($"Wrong version of memory structure, supported version is 10 your version: {version}.");
            }

            // CreateLayers returns false when every grass cell is zero, which is reported as an
            // empty mower map.
            if(!CreateLayers(byteArray))
            {
                _logger.Error("No map on mower, failed to load layers");
                throw new MapParseException("No map on mower, failed to load layers");
            }

            // Runs after CreateLayers, so an image that fails the checks above leaves
            // _mapInformation from the previous load.
            LoadMapInformation(byteArray);

            // Only a fully successful load re-enables editing after a LoadMapReadOnly call.
            _readonly = false;
            
            return Task.FromResult(1);
           
        }
        catch (Exception e)
        {
            // The two MapParseExceptions thrown above also land here and are rethrown as the inner
            // exception of this generic one, as are index errors from short buffers or
            // out-of-range coordinates.
            _logger.Error("Failed to load mower map");
            throw new MapParseException("Something went wrong when parsing mower map", e);
        }
    }
    
    /// <summary>
    /// Needs a prior LoadMap on this instance, which supplies the buffer, the field table and
    /// _maxBlocks. Only the grass layer comes from the map argument. Returns null when the map was
    /// loaded read-only, has no grass layer, or uses more blocks than there are slots.
    /// </summary>
    public byte[] ToByteArray(MowerMap map)
    {
        if (_readonly)
        {
            _logger.Warn("Failed to convert mower map to byte array. Map loaded as readonly");
            return null;
        }
        
        // Same reference as _originalByteArray, so every write below changes the loaded buffer in
        // place.
        var byteArray = _originalByteArray;
        
        // The grass layer comes from the argument map, while the layout and buffer come from this
        // instance.
        var grassLayer = map.Layers.FirstOrDefault(l => l.Type == MapLayerType.Grass);
        
        if (grassLayer == null)
        {
            _logger.Warn("Failed to convert mower map to byte array. No grass layer in Mower map");
            return null;
        }
        
        var grassLayerToByteArray = GrassLayerToByteArray(grassLayer);

        // Both arrays are null only when the block count exceeded _maxBlocks; nothing has been
        // written to the buffer at that point.
        if (grassLayerToByteArray.BlockByteArray == null || grassLayerToByteArray.BlockPositions == null)
            return null;
        
        var byteArrayInfo = _byteArrayInfo.First(info => info.Type == ByteArrayInfoItemType.Blocks);
        
        // The Blocks region is 12288 bytes, which equals 48 slots * 256 bytes, the exact length
        // GrassLayerToByteArray allocates.
        for (var i = 0; i < byteArrayInfo.Length; i++)
            byteArray[byteArrayInfo.Offset + i] = grassLayerToByteArray.BlockByteArray[i];

        
        var blockPositionsInfo = _byteArrayInfo.First(info => info.Type == ByteArrayInfoItemType.BlockPositions);
        
        // Copies 96 bytes, that is the first 48 ushort slots of the serialized positions; empty
        // slots are written as zero.
        for (var i = 0; i < blockPositionsInfo.Length; i++)
            byteArray[blockPositionsInfo.Offset + i] = grassLayerToByteArray.BlockPositions[i];

        // Must run after both regions are rewritten, because the checksum covers them; fields
        // other than blocks, positions and checksum keep their loaded bytes.
        var checkSum = CalculateCheckSum(byteArray);
        
        var checkSumInfo = _byteArrayInfo.First(info => info.Type == ByteArrayInfoItemType.Checksum);
        
        // Writes the four checksum bytes in BitConverter order (little-endian on common platforms)
        // at offset 15968.
        for (var i = 0; i < checkSumInfo.Length; i++)
            byteArray[checkSumInfo.Offset + i] = checkSum[i];
            
        return byteArray;
    }

 
    /// <summary>
    /// Rebuilds the paint layer as a fresh cell-by-cell copy of the grass layer, discarding unsaved
    /// painting; throws if no grass layer exists. It does not check _readonly.
    /// </summary>
    public void ResetPaintLayer()
    {
        var paintLayer = new MapLayer(_mapWidthAndHeight);
        paintLayer.Type = MapLayerType.Paint;
        
        var grassLayer = _layers.First(l => l.Type == MapLayerType.Grass);
        
        for (var x = 0; x < paintLayer.Cells.GetLength(0); x++)
        {
            for (var y = 0; y < paintLayer.Cells.GetLength(1); y++)
            {
                paintLayer.Cells[x, y] = grassLayer.Cells[x, y];
            }
        }
        // Removes by type rather than by reference, so any earlier paint layer is dropped before
        // the new one is added.
        _layers.RemoveWhere(l => l.Type == MapLayerType.Paint);
        _layers.Add(paintLayer);
    }
    
    
    /// <summary>
    /// Writes only to the paint layer; grass changes only when SaveDrawing is called. Coordinates
    /// outside 0..511 throw from the array index.
    /// </summary>
    public Task<bool> AddPaintedPixel(int x, int y, byte value)
    {
        if (_readonly)
        {
            _logger.Warn("Failed to add painted pixel. Map loaded as readonly");
            return Task.FromResult(false);
        }
        
        _layers.First(l => l.Type == MapLayerType.Paint).Cells[x, y] = value;
        
        return Task.FromResult(true);
    }

    /// <summary>
    /// Copies the whole paint layer over grass, then calls ResetPaintLayer so the paint layer
    /// starts again as a copy of the updated grass.
    /// </summary>
    public bool SaveDrawing()
    {
        if (_readonly)
        {
            _logger.Warn("Failed to add painted pixel. Map loaded as readonly");
            return false;
        }

        var paintLayer = _layers.First(l => l.Type == MapLayerType.Paint);
        var grassLayer = _layers.First(l => l.Type == MapLayerType.Grass);
        
        for (var x = 0; x < paintLayer.XLength(); x++)
        {
            for (var y = 0; y < paintLayer.YLength(); y++)
            {
                grassLayer.Cells[x, y] = paintLayer.Cells[x, y];
            }
        }

        ResetPaintLayer();
        
        return true;
    }

    /// <summary>
    /// Widens the bounding box to include (x, y); called for every cell of every loaded block,
    /// including zero-valued cells.
    /// </summary>
    public void SetOuterPoints(int x, int y)
    {
        if (y < HighestPointOfMap)
        {
            HighestPointOfMap = y;
        }
        
        if (y > LowestPointOfMap)
        {
            LowestPointOfMap = y;
        }
        
        if (x < MostLeftPointOfMap)
        {
            MostLeftPointOfMap = x;
        }
        
        if (x > MostRightPointOfMap)
        {
            MostRightPointOfMap = x;
        }
    }
    
    /// <summary>
    /// Integer midpoint, e.g. left 16 and right 47 give (47 + 16) / 2 = 31. With untouched
    /// sentinels, (int.MaxValue + int.MinValue) / 2 = -1 / 2 = 0.
    /// </summary>
    public void SetCenterOfMap()
    {
        CenterOfMapX = (MostRightPointOfMap + MostLeftPointOfMap) / 2;
        CenterOfMapY = (LowestPointOfMap + HighestPointOfMap) / 2;
    }
    
    /// <summary>
    /// Returns a new array of exactly length bytes; Array.Copy throws when the range runs past the
    /// end of the source.
    /// </summary>
    private static byte[] GetRangeOfByteArray(byte[] sourceByteArray,int startIndex, int length)
    {
        var destinationByteArray = new byte[length];
        Array.Copy(sourceByteArray, startIndex, destinationByteArray, 0, length);
        return destinationByteArray;
    }
    
    /// <summary>
    /// Copies a lengthX by lengthY rectangle starting at (startX, startY), keeping the [x, y] index
    /// order of the source.
    /// </summary>
    private static byte[,] GetRangeOfMultiDimensionalByteArray(byte[,] sourceArray, int startX, int lengthX, int startY, int lengthY)
    {
        var destinationArray = new byte[lengthX, lengthY];
        for (var i = 0; i < lengthX; i++)
        {
            for (var j = 0; j < lengthY; j++)
            {
                destinationArray[i, j] = sourceArray[startX + i, startY + j];
            }
        }
        return destinationArray;
    }

    /// <summary>
    /// Rebuilds the display list from scratch for a fixed set of ten fields, in this order.
    /// </summary>
    private void LoadMapInformation(byte[] byteArray)
    {
        _mapInformation.Clear();
        
        _mapInformation.Add(GetMapInformation(byteArray, ByteArrayInfoItemType.LastMowedTime));
        _mapInformation.Add(GetMapInformation(byteArray, ByteArrayInfoItemType.LastWeekMowedTime));
        _mapInformation.Add(GetMapInformation(byteArray, ByteArrayInfoItemType.LastPeriodStartTime));
        _mapInformation.Add(GetMapInformation(byteArray, ByteArrayInfoItemType.OutsideMapCounter));
        _mapInformation.Add(GetMapInformation(byteArray, ByteArrayInfoItemType.CounterGoodSignal));
        _mapInformation.Add(GetMapInformation(byteArray, ByteArrayInfoItemType.CounterBadSignal));
        _mapInformation.Add(GetMapInformation(byteArray, ByteArrayInfoItemType.NextStartWayAngle));
        _mapInformation.Add(GetMapInformation(byteArray, ByteArrayInfoItemType.NextStartWayDistance));
        _mapInformation.Add(GetMapInformation(byteArray, ByteArrayInfoItemType.NextStartWayWay));
        _mapInformation.Add(GetMapInformation(byteArray, ByteArrayInfoItemType.NumberOfUsedBlocks));
    }

    /// <summary>
    /// Reads the field's bytes and interprets them by unit size, producing a name/value pair where
    /// the value shows the number and its raw hex.
    /// </summary>
    private MapInformationItem GetMapInformation(byte[] byteArray, ByteArrayInfoItemType infoItemType)
    {
        var info = _byteArrayInfo.First(i => i.Type == infoItemType);
        var byteItem = GetRangeOfByteArray(byteArray, _byteArrayInfo.First(i => i.Type == infoItemType).Offset, _byteArrayInfo.First(i => i.Type == infoItemType).Length);
        uint x;
        // Size 2 or 4 reads an unsigned integer in BitConverter byte order; any other size shows
        // only the first byte.
        switch (info.Size)
        {
            case 2:
                x = BitConverter.ToUInt16(byteItem, 0);
                break;
            case 4:
                x = BitConverter.ToUInt32(byteItem, 0);
                break;
            default:
                x = byteItem.First();
                break;
        }
        // Bytes 0x34 0x12 at size 2 give "4660 (0x3412)" on a little-endian machine; the hex keeps
        // stored byte order.
        var byteItemString = x +" (0x"+BitConverter.ToString(byteItem).Replace("-", string.Empty)+")";
        var mapInformation = new MapInformationItem()
        {
            Name = Enum.GetName(typeof(ByteArrayInfoItemType), infoItemType),
            Value = byteItemString
        };

        return mapInformation;
    }
    
    /// <summary>
    /// XORs every field except the checksum, each read in its own unit size, into one 32-bit value.
    /// The checksum field itself is left out of the sum.
    /// </summary>
    private byte[] CalculateCheckSum(byte[] byteArray)
    {
        // The first 15968 bytes are every byte before the checksum field, so each table offset
        // below indexes this copy directly.
        byte[] byteArrayContent = GetRangeOfByteArray(byteArray, 0, 15968);
        uint checkSum = 0x00000000;
        // Align entries are visited too, so their bytes count toward the checksum.
        foreach (var byteArrayInfoItem in _byteArrayInfo)
        {
            if(byteArrayInfoItem.Type == ByteArrayInfoItemType.Checksum)
                continue;

            var contentToCalculate = GetRangeOfByteArray(byteArrayContent,byteArrayInfoItem.Offset, byteArrayInfoItem.Length);
            
            // Steps by the unit size, so a 96-byte region of size 2 contributes 48 ushort values.
            for (var i = 0; i < contentToCalculate.Length; i += byteArrayInfoItem.Size)
            {
                uint value = 0;
                switch(byteArrayInfoItem.Size)
                {
                    case 2:
                        value = BitConverter.ToUInt16(GetRangeOfByteArray(contentToCalculate, i, byteArrayInfoItem.Size), 0);
                        break;
                    case 4:
                        value = BitConverter.ToUInt32(GetRangeOfByteArray(contentToCalculate, i, byteArrayInfoItem.Size), 0);
                        break;
                    default:
                        value = GetRangeOfByteArray(contentToCalculate, i, byteArrayInfoItem.Size).First();
                        break;
                }
                // Narrower values only affect the low bits: XORing 0x1234 into 0x00010000 gives
                // 0x00011234.
                checkSum ^= value;
            }
        }
        // BitConverter supplies the four bytes in platform order, the same order used when the
        // fields were read.
        return BitConverter.GetBytes(checkSum);
    }
    
    
    
    /// <summary>
    /// Fixed layout of version 10: entries run back to back from offset 0 through 15971, each with
    /// byte offset, byte length and the unit size in which the region is read.
    /// </summary>
    private void LoadByteArrayInfo()
    {
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.VersionOfMemoryStructure, Length = 1, Offset = 0, Size = 1});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.GardenStatus, Length = 1, Offset = 1, Size = 1});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.Align, Length = 1, Offset = 2, Size = 1});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.OneWeekSinceMowed, Length = 1, Offset = 3, Size = 1});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.LastMowedTime, Length = 4, Offset = 4, Size = 4});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.LastWeekMowedTime, Length = 4, Offset = 8, Size = 4});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.Align, Length = 2, Offset = 12, Size = 2});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.MeanValueBlocks, Length = 384, Offset = 14, Size = 2});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.Align, Length = 1, Offset = 398, Size = 1});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.FinishedMowed, Length = 1, Offset = 399, Size = 1});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.LastPeriodStartTime, Length = 4, Offset = 400, Size = 4});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.Align, Length = 2, Offset = 404, Size = 2});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.Align, Length = 2, Offset = 406, Size = 2});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.LeastMowedPosition, Length = 4, Offset = 408, Size = 4});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.LeastMowedPositionQueue, Length = 20, Offset = 412, Size = 4});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.LeastMowedPositionHistory, Length = 20, Offset = 432, Size = 4});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.Align, Length = 2, Offset = 452, Size = 2});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.OutsideMapCounter, Length = 2, Offset = 454, Size = 2});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.Align, Length = 2, Offset = 456, Size = 2});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.Align, Length = 2, Offset = 458, Size = 2});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.CounterGoodSignal, Length = 4, Offset = 460, Size = 4});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.CounterBadSignal, Length = 4, Offset = 464, Size = 4});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.Align, Length = 2, Offset = 468, Size = 2});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.NextStartWayAngle, Length = 2, Offset = 470, Size = 2});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.NextStartWayDistance, Length = 4, Offset = 472, Size = 4});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.Align, Length = 1, Offset = 476, Size = 1});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.NextStartWayWay, Length = 1, Offset = 477, Size = 1});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.CsPositionX, Length = 2, Offset = 478, Size = 2});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.CsPositionY, Length = 2, Offset = 480, Size = 2});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.RefGpsPositionHdop, Length = 2, Offset = 482, Size = 2});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.RefGpsPositionEast, Length = 1, Offset = 484, Size = 1});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.RefGpsPositionNorth, Length = 1, Offset = 485, Size = 1});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.RefGpsPositionNoOfSat, Length = 1, Offset = 486, Size = 1});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.RefGpsPositionGpsQuality, Length = 1, Offset = 487, Size = 1});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.RefGpsPositionLatitudeDecimalMinutes, Length = 4, Offset = 488, Size = 4});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.RefGpsPositionLatitudeDegreesMinutes, Length = 4, Offset = 492, Size = 4});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.RefGpsPositionLongitudeDecimalMinutes, Length = 4, Offset = 496, Size = 4});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.RefGpsPositionLongitudeDegreesMinutes, Length = 4, Offset = 500, Size = 4});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.NumberOfUsedBlocks, Length = 2, Offset = 504, Size = 2});
        // 96 bytes read as 48 ushort slots, one block position per slot.
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.BlockPositions, Length = 96, Offset = 506, Size = 2});
        // 48 blocks of 256 bytes; slot k's data starts at 602 + k * 256.
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.Blocks, Length = 12288, Offset = 602, Size = 1});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.NumberOfWirePositions, Length = 6, Offset = 12890, Size = 2});
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.WiresXYPosition, Length = 3072, Offset = 12896, Size = 2});
        // Stored after all other fields so CalculateCheckSum can take bytes 0..15967 as its input.
        _byteArrayInfo.Add(new ByteArrayInfo(){ Type = ByteArrayInfoItemType.Checksum, Length = 4, Offset = 15968, Size = 4});
    }
    
    /// <summary>
    /// Packs the non-empty 16x16 blocks of a layer into slot order, storing each block's data
    /// together with its grid position.
    /// </summary>
    private GrassLayerToByteArrayModel GrassLayerToByteArray(MapLayer layer)
    {
        var blocksInfo = LayerToBlocks(layer);
        // All-zero blocks are dropped, so the slot count needed equals the number of blocks
        // holding any non-zero cell.
        blocksInfo =  blocksInfo.Where(b => b.HasValues).ToList();
        
        // More non-empty blocks than slots cannot be stored; both arrays come back null and
        // ToByteArray gives up.
        if(blocksInfo.Count > _maxBlocks)
        {
            _logger.Warn($"The number of blocks used exceeds the maximum number of blocks that can be stored, Used blocks:{blocksInfo.Count}, maximum of blocks:{_maxBlocks}");
            return new GrassLayerToByteArrayModel()
            {
                BlockByteArray = null,
                BlockPositions = null,
            };
        }
        
        // Sized by the region's byte length (96) rather than its slot count; only the first 96
        // serialized bytes are copied by ToByteArray.
        var blockPositions = new ushort[_byteArrayInfo.First(info => info.Type == ByteArrayInfoItemType.BlockPositions).Length];
        // 256 * 48 = 12288 bytes; slots beyond blocksInfo.Count stay zero, which CreateGrassLayer
        // reads as unused.
        var blockByteArray = new byte[ _blockSize * _maxBlocks];

        for (var i = 0; i < blocksInfo.Count; i++)
        {
            var block = blocksInfo[i];
            // Always true after the filter above, so every kept block records its position.
            if (block.HasValues)
            {
                blockPositions[i] = block.BlockPosition;
            }
            
            // Block i goes to byte i * 256, matching how CreateGrassLayer reads slot k at k * 256.
            Buffer.BlockCopy(block.BlockByteArray, 0, blockByteArray, i * _blockSize, _blockSize);
        }

        return new GrassLayerToByteArrayModel()
        {
            BlockByteArray = blockByteArray,
            BlockPositions = blockPositions.SelectMany(b => BitConverter.GetBytes(b)).ToArray(),
        };
    }
    
    /// <summary>
    /// One 16x16 block flattened to 256 bytes, with its grid index 0..1023 and whether any cell is
    /// non-zero.
    /// </summary>
    private struct Block
    {
        public byte[] BlockByteArray;
        public bool HasValues;
        public ushort BlockPosition;
    }
    
    /// <summary>
    /// Cuts the layer into all 1024 blocks in position order, row by row of the 32x32 block grid.
    /// </summary>
    private List<Block> LayerToBlocks(MapLayer layer)
    {
        // 512 / 16 = 32 blocks per row and per column.
        var mapWidthAndHeightBlocks = _mapWidthAndHeight / (int)Math.Sqrt(_blockSize);
        var returnBlocks = new List<Block>();
        
        for (ushort blockPosition = 0; blockPosition < _gardenSize; blockPosition++)
        {
            var widthAndHeightOfBlock = (int)Math.Sqrt(_blockSize);
            // Position 65 gives column 65 % 32 = 1 and row 65 / 32 = 2, so its cell origin is (16,
            // 32).
            var mapXPosition = (blockPosition % mapWidthAndHeightBlocks) * (int)Math.Sqrt(_blockSize);
            var mapYPosition = (blockPosition / mapWidthAndHeightBlocks) * (int)Math.Sqrt(_blockSize);
            var blockData = GetRangeOfMultiDimensionalByteArray(layer.Cells, mapXPosition, widthAndHeightOfBlock, mapYPosition, widthAndHeightOfBlock);
            var byteBlock = new List<byte>();
            
            // Flattens with x varying fastest: byte 17 is cell (1, 1) of the block, the same order
            // CreateGrassLayer uses to unpack.
            for(var i = 0; i < blockData.Length; i++)
            {
                var x = i % (int)Math.Sqrt(_blockSize);
                var y = i / (int)Math.Sqrt(_blockSize);
                byteBlock.Add(blockData[x,y]);
            }
            
            // A block with any non-zero cell counts as used; all-zero blocks are left out of the
            // written image.
            var hasValues = byteBlock.Any(v => v != 0);

            returnBlocks.Add(new Block()
            {
                BlockByteArray = byteBlock.ToArray(),
                BlockPosition = blockPosition,
                HasValues = hasValues
            });
        }
        
        return returnBlocks;
    }
    
    /// <summary>
    /// The region is 96 bytes, read as 48 ushort slots, so _maxBlocks becomes 48. That matches
    /// 12288 / 256 in the Blocks region. Every slot is returned in order, so slot k stays at index
    /// k; a slot value of 0 may be unused or the top-left block.
    /// </summary>
    private List<int> GetBlockPositions(byte[]byteArray)
    {
        // Reads the BlockPositions region from the passed image using offset and length from the
        // field table.
        var blockPositionsByteArray = GetRangeOfByteArray(byteArray, 
            _byteArrayInfo.First(i => i.Type == ByteArrayInfoItemType.BlockPositions).Offset, 
            _byteArrayInfo.First(i => i.Type == ByteArrayInfoItemType.BlockPositions).Length);
      
        var blockPositions = new List<ushort>();
        
        for (var i = 0; i < blockPositionsByteArray.Length;)
        {
            blockPositions.Add(BitConverter.ToUInt16(blockPositionsByteArray, i));
            // Steps by the region's unit size of 2, so each slot's ushort is read once.
            i += _byteArrayInfo.First(b => b.Type == ByteArrayInfoItemType.BlockPositions).Size;
        }
        
        var mapList = blockPositions.Select(i => (int) i).ToList();
        // Side effect: the slot count read here becomes the limit ToByteArray checks later.
        _maxBlocks = mapList.Count();

        return mapList;
    }
    
    /// <summary>
    /// Grass is built first because it sets _maxBlocks and the bounding box, and CreatePaintLayer
    /// copies from it.
    /// </summary>
    private bool CreateLayers(byte[] byteArray)
    {
        // Only grass content decides success; the other layers are built regardless.
        var mapContainsData = CreateGrassLayer(byteArray);

        CreateWireLayer(byteArray);

        CreatePrioritizedPointsLayer(byteArray);

        CreateChargingStationLayer(byteArray);

        CreateLeastMowedPositionLayer(byteArray);

        // Added last, after grass exists, as a cell-by-cell copy of it.
        CreatePaintLayer();
        
        return mapContainsData;
    }
    
    /// <summary>
    /// Marks one cell from a single 32-bit value that encodes position as y * 512 + x.
    /// </summary>
    private void CreateLeastMowedPositionLayer(byte[] byteArray)
    {
        var leastMowedPositionInfo = _byteArrayInfo.First(i => i.Type == ByteArrayInfoItemType.LeastMowedPosition);
        var contentArray = GetRangeOfByteArray(byteArray, leastMowedPositionInfo.Offset, leastMowedPositionInfo.Length);
        var leastMowedPositionLayer = new MapLayer(_mapWidthAndHeight);
        leastMowedPositionLayer.Type = MapLayerType.LeastMowedPosition;
        // E.g. 1030 gives x = 1030 % 512 = 6 and y = 1030 / 512 = 2. A value of 512 * 512 or more
        // puts y off the grid and the index throws.
        var x = BitConverter.ToUInt32(contentArray, 0) % _mapWidthAndHeight;
        var y = BitConverter.ToUInt32(contentArray, 0) /_mapWidthAndHeight;
        leastMowedPositionLayer.Cells[x,y] = 1;
        _layers.Add(leastMowedPositionLayer);
    }
    
    /// <summary>
    /// Unlike ResetPaintLayer it removes nothing, relying on ResetMapValues having cleared the
    /// layers.
    /// </summary>
    private void CreatePaintLayer()
    {
        var paintLayer = new MapLayer(_mapWidthAndHeight);
        paintLayer.Type = MapLayerType.Paint;
        var grassLayer = _layers.First(l => l.Type == MapLayerType.Grass);
        
        for (var x = 0; x < paintLayer.Cells.GetLength(0); x++)
        {
            for (var y = 0; y < paintLayer.Cells.GetLength(1); y++)
            {
                paintLayer.Cells[x, y] = grassLayer.Cells[x, y];
            }
        }
        _layers.Add(paintLayer);
    }
    
    /// <summary>
    /// Reads the 20-byte queue as five 32-bit values, each encoded as y * 512 + x, and marks each
    /// cell with 1; a zero entry marks (0, 0).
    /// </summary>
    private void CreatePrioritizedPointsLayer(byte[] byteArray)
    {
        var prioretyPointsInfo = _byteArrayInfo.First(i => i.Type == ByteArrayInfoItemType.LeastMowedPositionQueue);
        var contentArray = GetRangeOfByteArray(byteArray, prioretyPointsInfo.Offset, prioretyPointsInfo.Length);
        var prioretyPointsLayer = new MapLayer(_mapWidthAndHeight);
        prioretyPointsLayer.Type = MapLayerType.PrioritizedPoints;
        // Advances by the 4-byte unit size, so the loop runs 20 / 4 = 5 times.
        for (var i = 0; i < contentArray.Length;)
        {
            var prioretyPointInfoByteArray = GetRangeOfByteArray(contentArray, i, prioretyPointsInfo.Size);
            var x = BitConverter.ToUInt32(prioretyPointInfoByteArray, 0) % _mapWidthAndHeight;
            var y = BitConverter.ToUInt32(prioretyPointInfoByteArray, 0) /_mapWidthAndHeight;
           
            prioretyPointsLayer.Cells[x,y] = 1;
            
            i += prioretyPointsInfo.Size;
        }
        _layers.Add(prioretyPointsLayer);
    }
    
    /// <summary>
    /// X and y are stored as separate ushort fields at 478 and 480, not packed into one value like
    /// the least-mowed position.
    /// </summary>
    private void CreateChargingStationLayer(byte[] byteArray)
    {
        var csPositionXInfo = _byteArrayInfo.First(i => i.Type == ByteArrayInfoItemType.CsPositionX);
        var csPositionXByteArray = GetRangeOfByteArray(byteArray, csPositionXInfo.Offset, csPositionXInfo.Length);
        
        var csPositionYInfo = _byteArrayInfo.First(i => i.Type == ByteArrayInfoItemType.CsPositionY);
        var csPositionYByteArray = GetRangeOfByteArray(byteArray, csPositionYInfo.Offset, csPositionYInfo.Length);

        // Coordinates of 512 or more fall outside the grid and the cell write throws, which
        // LoadMap wraps.
        var x = BitConverter.ToUInt16(csPositionXByteArray,0);
        var y = BitConverter.ToUInt16(csPositionYByteArray,0);
        
        var chargingStationLayer = new MapLayer(_mapWidthAndHeight);
        chargingStationLayer.Cells[x, y] = 1;
        chargingStationLayer.Type = MapLayerType.ChargingStation;
        _layers.Add(chargingStationLayer);
    }

    /// <summary>
    /// Plots every (x, y) pair of the 3072-byte wire region, 4 bytes per pair, so 768 points;
    /// all-zero pairs mark cell (0, 0).
    /// </summary>
    private void CreateWireLayer(byte[] byteArray)
    {
        var wireXYPositionInfo = _byteArrayInfo.First(i => i.Type == ByteArrayInfoItemType.WiresXYPosition);
        var wireXYPositionByteArray = GetRangeOfByteArray(byteArray, wireXYPositionInfo.Offset, wireXYPositionInfo.Length);
        var wireLayer = new MapLayer(_mapWidthAndHeight);
        wireLayer.Type = MapLayerType.GuideWire;
        for (var i = 0; i < wireXYPositionByteArray.Length;)
        {
            // Takes one pair: bytes 0..1 are x and bytes 2..3 are y.
            var wireXYPositionInfoByteArray = GetRangeOfByteArray(wireXYPositionByteArray, i, wireXYPositionInfo.Size * 2);
            var x = BitConverter.ToUInt16(wireXYPositionInfoByteArray,0);
            var y = BitConverter.ToUInt16(wireXYPositionInfoByteArray,wireXYPositionInfo.Size);
            
            wireLayer.Cells[x, y] = 1;
            
            i += wireXYPositionInfo.Size*2;
        }
       _layers.Add(wireLayer);
    }
    
    /// <summary>
    /// Unpacks each slot's 256 bytes into the block named by its position and updates the bounding
    /// box. Returns whether any cell is non-zero.
    /// </summary>
    private bool CreateGrassLayer(byte[] byteArray)
    {
        var mapHasContent = false;
        
        // Must run before the loop: it reads the slot positions and sets _maxBlocks.
        var blockPositions = GetBlockPositions(byteArray);
        var layer = new MapLayer(_mapWidthAndHeight);
        layer.Type = MapLayerType.Grass;
        var grassByteArray = GetRangeOfByteArray(byteArray, 
            _byteArrayInfo.First(i => i.Type == ByteArrayInfoItemType.Blocks).Offset, 
            _byteArrayInfo.First(i => i.Type == ByteArrayInfoItemType.Blocks).Length);
        
        var positionCounter = 0;
        foreach (var blockPosition in blockPositions)  
        {
            var widthAndHeightOfMapInBlocks = _mapWidthAndHeight / (int)Math.Sqrt(_blockSize);
            var mapXposition = (blockPosition % widthAndHeightOfMapInBlocks) * (int)Math.Sqrt(_blockSize) ;
            var mapYposition = (blockPosition / widthAndHeightOfMapInBlocks) * (int)Math.Sqrt(_blockSize);
            // Slot k's data is the k-th 256-byte chunk of the Blocks region, whatever position the
            // slot names.
            var blockData = GetRangeOfByteArray(grassByteArray, positionCounter, _blockSize);

            // A slot holding position 0 with no data is an unused slot.
            if (blockPosition == 0 && blockData.All(v => v == 0))
            {
                positionCounter += _blockSize;
                continue;
            }

            // Example: a slot naming position 65 has origin (16, 32), so byte 20 lands at x = 20 %
            // 16 + 16 = 20 and y = 20 / 16 + 32 = 33.
            for (var i = 0; i < blockData.Length; i++)
            {
                var value = blockData[i];
                var x = i % (int)Math.Sqrt(_blockSize) + mapXposition;
                var y = i / (int)Math.Sqrt(_blockSize) + mapYposition;
                
                // Runs for zero cells too, so the bounding box covers whole loaded blocks, not
                // just non-zero cells.
                SetOuterPoints(x, y);
                
                layer.Cells[x, y] = value;

                if (value != 0)
                {
                    mapHasContent = true;
                }
            }
            positionCounter += _blockSize;
        }

        // The center is taken only after every block has widened the bounding box.
        SetCenterOfMap();
        
        _layers.Add(layer);
        
        return mapHasContent;
    }

    /// <summary>
    /// Leaves _mapInformation, _originalByteArray, _maxBlocks and _readonly as they are; LoadMap
    /// replaces those later.
    /// </summary>
    private void ResetMapValues()
    {
        _layers.Clear();

        _byteArrayInfo.Clear();
        
        // Sentinels chosen so that any real coordinate moves each bound on the first
        // SetOuterPoints call.
        LowestPointOfMap = int.MinValue;
        MostRightPointOfMap = int.MinValue;
        HighestPointOfMap = int.MaxValue;
        MostLeftPointOfMap = int.MaxValue;

        CenterOfMapX = 0;
        CenterOfMapY = 0;
    }
    
    /// <summary>
    /// One field of the image: byte offset, total byte length, and the unit size in bytes (1, 2 or
    /// 4) used to read its values.
    /// </summary>
    private struct ByteArrayInfo
    {
        public ByteArrayInfoItemType Type;
        public int Offset;
        public int Length;
        public int Size;
    }

    /// <summary>
    /// Align names several table entries; First lookups would return only the first of them, while
    /// the checksum loop visits all.
    /// </summary>
    private enum ByteArrayInfoItemType
    {
        VersionOfMemoryStructure, GardenStatus, Align, OneWeekSinceMowed, LastMowedTime, LastWeekMowedTime, MeanValueBlocks, FinishedMowed, 
        LastPeriodStartTime, LeastMowedPosition, LeastMowedPositionQueue, LeastMowedPositionHistory, OutsideMapCounter, CounterGoodSignal, 
        CounterBadSignal, NextStartWayAngle, NextStartWayDistance, NextStartWayWay, CsPositionX, CsPositionY, RefGpsPositionHdop, 
        RefGpsPositionEast, RefGpsPositionNorth, RefGpsPositionNoOfSat, RefGpsPositionGpsQuality, RefGpsPositionLatitudeDecimalMinutes, 
        RefGpsPositionLatitudeDegreesMinutes, RefGpsPositionLongitudeDecimalMinutes, RefGpsPositionLongitudeDegreesMinutes, 
        NumberOfUsedBlocks, BlockPositions, Blocks, NumberOfWirePositions, WiresXYPosition, Checksum
    }

    /// <summary>
    /// Serialized grass data for ToByteArray: 12288 block bytes and the serialized slot positions,
    /// with both set to null when the blocks do not fit.
    /// </summary>
    private struct GrassLayerToByteArrayModel
    {
        public byte[] BlockPositions;
        public byte[] BlockByteArray;
    }
        
}
