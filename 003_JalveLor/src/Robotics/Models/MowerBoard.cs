/*
 * Describes one circuit board of a mower: a board type version, a serial number, a production
 * date, a node name and an identifier. Either constructor fills the read-only fields once. When no
 * identifier is passed, one is built from the serial number and production date. The node name is
 * mapped onto the BoardType enum, and MowerBoardCollection uses that mapping to pick boards out.
 */
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace JalveLor.Robotics.Models;

public record MowerBoard
{
    private readonly Version _BoardType;
    private readonly ulong _SerialNumber;
    private readonly DateTime _ProductionDate;

    private readonly string _UId;
    private readonly string _NodeName;

    [JsonConstructor]
    public MowerBoard(Version boardType, ulong serialNumber, DateTime productionDate, string nodeName, string? uId = null)
    {
        _NodeName = nodeName;
        _BoardType = boardType;
        _SerialNumber = serialNumber;
        _ProductionDate = productionDate;
        // With no uId given, serial 42 yields "42" followed by the date in the "u" pattern. The
        // date is formatted as stored, with no UTC conversion.
        _UId = uId ?? GenerateUId(SerialNumber, ProductionDate);
    }

    public MowerBoard(string boardType, string serialNumber, string productionDate, string nodeName, string? uId = null)
    {
        _NodeName = nodeName;
        _BoardType = new Version(boardType);
        // A serial that is not numeric becomes 0 instead of throwing.
        _SerialNumber = ulong.TryParse(serialNumber, out ulong parsedSerialNumber) ? parsedSerialNumber : 0;
        // Unlike the serial number, a bad version or date string makes the constructor throw. The
        // date is converted to UTC before it is stored.
        _ProductionDate = DateTime.Parse(productionDate).ToUniversalTime();
        _UId = uId ?? GenerateUId(SerialNumber, ProductionDate);
    }

    public Version BoardType => _BoardType;
    public UInt64 SerialNumber => _SerialNumber;
    public DateTime ProductionDate => _ProductionDate;

    public string UId => _UId;
    public string NodeName => _NodeName;

    public BoardType GetLegacyMowerBoard()
    {
        // Matching ignores case under the current culture, so "MAIN" and "Main" both map to
        // MainBoard. Any name not listed maps to Unknown.
        return NodeName.ToLower() switch
        {
            "main" => Models.BoardType.MainBoard,
            "comboard" => Models.BoardType.ComBoard,
            "hmi" => Models.BoardType.MmiBoard,
            "ultrasonic" => Models.BoardType.UltraSonicBoard,
            _ => Models.BoardType.Unknown
        };
    }

    private string GenerateUId(ulong serialNumber, DateTime productionDate)
    {
        return $"{serialNumber}{productionDate.ToString("u")}";
    }
}
