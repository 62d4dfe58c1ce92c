// ReSharper disable InconsistentNaming

namespace JalveLor.Robotics.Models;

/// <summary>
/// A list of boards that is equal to another when both hold equal boards in the same order. Boards
/// are compared by record value equality.
/// </summary>
public class MowerBoardCollection : List<MowerBoard>, IEquatable<MowerBoardCollection>
{
    public MowerBoardCollection()
    {
    }

    public MowerBoardCollection(IEnumerable<MowerBoard> boards)
    {
        AddRange(boards);
    }

    public static bool operator ==(MowerBoardCollection left, MowerBoardCollection right)
    {
        // Two null collections are equal. If only one is null, the result is false.
        if (left is null && right is null)
        {
            return true;
        }
        return left?.Equals(right) ?? false;
    }

    public static bool operator !=(MowerBoardCollection left, MowerBoardCollection right)
    {
        if (left is null && right is null)
        {
            return false;
        }
        // If left is null and right is not, Equals is never called, the null result is not true,
        // and the method returns true.
        return left?.Equals(right) != true;
    }

    public MowerBoard? GetMainBoard()
    {
        // Returns the first board whose node name maps to the given type, or null if none does.
        return Find(x => x.GetLegacyMowerBoard() == BoardType.MainBoard);
    }

    public MowerBoard? GetUltrasonicBoard()
    {
        return Find(x => x.GetLegacyMowerBoard() == BoardType.UltraSonicBoard);
    }

    public MowerBoard? GetMmiBoard()
    {
        return Find(x => x.GetLegacyMowerBoard() == BoardType.MmiBoard);
    }

    public MowerBoard? GetComBoard()
    {
        return Find(x => x.GetLegacyMowerBoard() == BoardType.ComBoard);
    }

    public bool Equals(MowerBoardCollection? other)
    {
        if (other is null) return false;
        // The Count check lets lists of different lengths fail before any element is compared.
        return Count == other.Count && other.SequenceEqual(this);
    }

    public override bool Equals(object? obj)
    {
        if (obj is not MowerBoardCollection other) return false;
        return Equals(other);
    }

    public override int GetHashCode()
    {
        int hash = 17;
        foreach (var item in this)
        {
            // The hash depends on order, so the same boards in another order usually hash
            // differently, just as Equals treats them as unequal.
            hash = hash * 31 + item.GetHashCode();
        }
        return hash;
    }
}
