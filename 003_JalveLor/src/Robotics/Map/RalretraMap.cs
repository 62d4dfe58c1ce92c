/*
 * Holds a map as a pixel list plus a working copy, ManipulatedMap, onto which guide-wire and
 * prioritized-point overlays are drawn and erased. Drawing swaps in overlay pixels with matching X
 * and Y, and erasing puts back the Map pixel at the same list index. Painted pixels are buffered
 * and later written into Map by SavePaintedPoints. Extents come from calling ResetOuterPoints,
 * then SetOuterPoints for each point, then SetCenterOfMap.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NLog;

namespace JalveLor.Robotics.Map;

public class RalretraMap : INotifyPropertyChanged
{
    /// <summary>
    /// Only writes made through the flag properties raise PropertyChanged; direct field writes, as
    /// in AddPaintedPixel, notify nobody.
    /// </summary>
    private bool _chargingStationLoaded;
    private bool _wiresLoaded;
    private bool _prioritizedPointLoaded;
    private bool _mapPainted;
    
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly List<Pixel> _paintedPoints= new ();

    
    public RalretraMap()
    {
        ResetAllMapValues();
        ResetOuterPoints();
    }
    
    public event PropertyChangedEventHandler? PropertyChanged;

    #region Attributes
    public int BlockSize { get; private set;}
    public Pixel? SelectedPixel { get; set; }
    public List<Pixel>? Map { get; set; }
    public List<Pixel>? ManipulatedMap { get; set; }
    public List<Pixel>? ChargingStation { get; set; }
    public List<Pixel>? Guide1 { get; set; }
    public List<Pixel>? Guide2 { get; set; }
    public List<Pixel>? Guide3 { get; set; }
    public List<Pixel>? Guide4 { get; set; }
    public List<Pixel>? Guide5 { get; set; }
    public MapLogic? MapLogic { get; set; }
    public int LowestPointOfMap { get; set; }
    public int MostRightPointOfMap { get; set; }
    public int HighestPointOfMap { get; set; }
    public int MostLeftPointOfMap { get; set; }
    public MapPoint CenterOfMap { get; set; }

    public List<Pixel>? PrioritizedPoints { get; set; }

    public List<Pixel> PaintedPoints
    {
        get
        {
            return _paintedPoints;    
        }
        } 
    
    public bool MapPainted
    {
        get => _mapPainted;
        set
        {
            _mapPainted = value;
            OnPropertyChanged();
        }
    }
    
    public bool ChargingStationLoaded
    {
        get => _chargingStationLoaded;
        set
        {
            _chargingStationLoaded = value;
            OnPropertyChanged();
        }
    }
    public bool PrioritizedPointLoaded
    {
        get => _prioritizedPointLoaded;
        set
        {
            _prioritizedPointLoaded = value;
            OnPropertyChanged();
        }
    }
    public bool WiresLoaded
    {
        get => _wiresLoaded;
        set
        {
            _wiresLoaded = value;
            OnPropertyChanged();
        }
    }
    #endregion

    /// <summary>
    /// Pixels with duplicate coordinates are all kept; SavePaintedPoints applies them in order, so
    /// the last one painted wins.
    /// </summary>
    public bool AddPaintedPixel(Pixel pixel)
    {
        try
        {
            _mapPainted = true;
            _paintedPoints.Add(pixel);
            return true;
        }
        catch (Exception)
        {
            return false;
        }

    }

    public void ClearPaintedPoints()
    {
        _paintedPoints.Clear();
        _mapPainted = false;
    }

    /// <summary>
    /// Copies Intensity and Type onto the matching Map pixel object in place, so lists sharing that
    /// object, like ManipulatedMap after ResetManipulatedMap, see the change.
    /// </summary>
    public bool SavePaintedPoints()
    {
        try
        {
            foreach (var paintedPixel in PaintedPoints)
            {
                // First throws when nothing matches; the catch then returns false, with earlier
                // pixels already updated and the buffer kept.
                var pixelInMap=Map!.First(p => p.X == paintedPixel.X && p.Y == paintedPixel.Y);
                pixelInMap.Intensity = paintedPixel.Intensity;
                pixelInMap.Type = paintedPixel.Type;
            }

            _mapPainted = false;
            ClearPaintedPoints();
            return true;
        }
        catch (Exception whichException)
        {
            _logger.Warn("Failed to save painted points to original map");
            _logger.Error(whichException);
            return false;
        }
    }
    public void SetCenterOfMap()
    {
        // This is an integer midpoint: left 10 and right 30 give x 20, and top 4 and bottom 21
        // give y 12 (25/2 truncated).
        int x=(MostRightPointOfMap + MostLeftPointOfMap) / 2;
        int y=(LowestPointOfMap + HighestPointOfMap) / 2;
        CenterOfMap = new MapPoint(x, y);
    }
    /// <summary>
    /// HighestPointOfMap keeps the smallest y and LowestPointOfMap the largest. After a reset the
    /// first call sets all four, so (10,20) gives left=right=10 and highest=lowest=20.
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
    /// Restores each overlay pixel in a copy from the Map entry at the matching index, which relies
    /// on Map and ManipulatedMap sharing pixel order; unmatched pixels are skipped.
    /// </summary>
    public List<Pixel> RemoveManipulation(List<Pixel> manipulation)
    {
        List<Pixel>  manipulatedMap = new List<Pixel>(ManipulatedMap!);
        List<Pixel>? map = Map;
        foreach (var pixel in manipulation)
        {
            int index = manipulatedMap.FindIndex(p => p.X == pixel.X && p.Y == pixel.Y);
            if (index != -1)
            {
                manipulatedMap[index] = map![index];
            }
        }
        return manipulatedMap;
    }
    /// <summary>
    /// Works on a shallow copy, replacing the first pixel with equal X and Y by the overlay Pixel
    /// object itself; ManipulatedMap changes only when the caller assigns the result.
    /// </summary>
    public List<Pixel> ManipulateMap(List<Pixel> manipulation)
    {
        List<Pixel>  manipulatedMap = new List<Pixel>(ManipulatedMap!);
        foreach (var pixel in manipulation)
        {
            for (var i = 0; i < manipulatedMap.Count; i++)
            {
                if (pixel.Y == manipulatedMap[i].Y && pixel.X == manipulatedMap[i].X)
                {
                    manipulatedMap[i] = pixel;
                    break;
                }
            }
        }
        return manipulatedMap;
    }
    /// <summary>
    /// Leaves PrioritizedPoints, SelectedPixel, MapLogic, the painted buffer and the flags
    /// untouched.
    /// </summary>
    public void ResetAllMapValues()
    {
        BlockSize = 0;
        Map=null;
        ManipulatedMap=null;
        ChargingStation=null;
        Guide1 = null;
        Guide2 = null;
        Guide3 = null;
        Guide4 = null;
        Guide5 = null;
        ResetOuterPoints();
    }
    public void ResetOuterPoints()
    {
        // These inverted sentinels make the first SetOuterPoints call replace every extreme; with
        // no points, SetCenterOfMap yields (0,0).
        LowestPointOfMap=-123456;
        MostRightPointOfMap=-123456;
        HighestPointOfMap=123456;
        MostLeftPointOfMap=123456;
        CenterOfMap = new MapPoint(0, 0);
    }
    /// <summary>
    /// Guides are drawn from Guide1 to Guide5, so at shared coordinates the later guide's pixel
    /// stays; the result is false only when all five are null.
    /// </summary>
    public bool ShowWires()
    {
        var returnValue = false;
        if(Guide1 == null && Guide2 == null && Guide3 == null && Guide4 == null && Guide5 == null)   return false;
        if (Guide1 != null)
        {
            ManipulatedMap = ManipulateMap(Guide1);
            returnValue = true;
        }
        if (Guide2 != null)
        {
            ManipulatedMap = ManipulateMap(Guide2);
            returnValue = true;
        }
        if (Guide3 != null)
        {
            ManipulatedMap = ManipulateMap(Guide3);
            returnValue = true;
        }
        if (Guide4 != null)
        {
            ManipulatedMap = ManipulateMap(Guide4);
            returnValue = true;
        }
        if (Guide5 != null)
        {
            ManipulatedMap = ManipulateMap(Guide5);
            returnValue = true;
        }
        return returnValue;
    }
    /// <summary>
    /// Restoring Map pixels also erases any other overlay, such as prioritized points, at those
    /// coordinates.
    /// </summary>
    public bool HideWires()
    {
        if(Guide1 == null && Guide2 == null && Guide3 == null && Guide4 == null && Guide5 == null)   return false;
        var returnValue = false;
        if (Guide1 != null)
        {
            ManipulatedMap = RemoveManipulation(Guide1);
            returnValue = true;
        }
        if (Guide2 != null)
        {
            ManipulatedMap = RemoveManipulation(Guide2);
            returnValue = true;
        }
        if (Guide3 != null)
        {
            ManipulatedMap = RemoveManipulation(Guide3);
            returnValue = true;
        }
        if (Guide4 != null)
        {
            ManipulatedMap = RemoveManipulation(Guide4);
            returnValue = true;
        }
        if (Guide5 != null)
        {
            ManipulatedMap = RemoveManipulation(Guide5);
            returnValue = true;
        }
        return returnValue;
    }

    /// <summary>
    /// PrioritizedPoints must be set; an empty list leaves the map unchanged and returns false.
    /// </summary>
    public bool ShowPrioritizedPoints()
    {
        if (PrioritizedPoints!.Count > 0)
        {
            ManipulatedMap = ManipulateMap(PrioritizedPoints);
            return true;
        }
        return false;
    }
    
    public bool HidePrioritizedPoints()
    {
        if (PrioritizedPoints!.Count > 0)
        {
            ManipulatedMap = RemoveManipulation(PrioritizedPoints);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Refills the existing list from Map instead of replacing it, so both lists then share the
    /// same Pixel objects.
    /// </summary>
    public void ResetManipulatedMap()
    {
        ManipulatedMap!.Clear();
        ManipulatedMap.AddRange(Map!);
    }
    /// <summary>
    /// CallerMemberName fills in the name of the flag property whose setter made the call.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public class Pixel
    {
        public int X { get; set; }
        public int Y { get; set; }
        public byte Intensity { get; set; }
        public PixelType Type { get; set; }
    }
    
    public enum PixelType
    {
        Map = 0,
        EmptyMap = 1,
        ChargingStation = 2,
        GuideWire1 = 3,
        GuideWire2 = 4,
        GuideWire3 = 5,
        GuideWire4 = 6,
        GuideWire5 = 7,
        PrioritizedPoint = 8
    }
}
