using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     A complex item containing statistics on operational time of the mower
/// </summary>
public interface ISearchTimeItem
{
    /// <summary>
    ///     Gets the index
    /// </summary>
    public byte Index { get; }

    /// <summary>
    ///     Returns TRUE if the item can be queried for information
    /// </summary>
    /// <returns>Whether or not the device responded</returns>
    public Task<bool> CheckItemExists(bool cached = true);

    /// <summary>
    ///     Gets the search time of this search time item
    /// </summary>
    public Task<ushort?> GetSearchTime(bool cached = true);
}
