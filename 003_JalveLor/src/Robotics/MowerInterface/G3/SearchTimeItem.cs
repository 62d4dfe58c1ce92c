/*
 * Represents one search-time slot identified by its index. The constructor builds the slot's
 * command once, and GetSearchTime reads the value through the base GetPropertyValue.
 * CheckItemExists decides from that value whether the slot holds data.
 */
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface.G3;

public class SearchTimeItem : ComponentBase, 
                                      ISearchTimeItem
{
    private const string SearchTimeValue = "searchtime";

    private readonly string _searchTimeMessage;

    public SearchTimeItem(byte       index,
                          SendHelper sendHelper,
                          bool       cacheEnabled,
                          System.TimeSpan expiresAfter) : base(sendHelper,
                                                               cacheEnabled,
                                                               expiresAfter)
    {
        this.Index = index;
        // Built once per item, e.g. index 5 gives OperatingData.GetOnePostSearchTime(index:5).
        this._searchTimeMessage = $"OperatingData.GetOnePostSearchTime(index:{this.Index})";
    }

    public byte Index { get; }

    [JalveLor.Robotics.MowerInterface.Cache.CacheInclude] 
    protected ushort? SearchTime { get; set; }

    /// <summary>
    /// A null value or 65535 counts as no item; any other value, including 0, counts as present.
    /// </summary>
    public async Task<bool> CheckItemExists(bool cached = true)
    {
        var seconds = await this.GetSearchTime(cached);
        if (!seconds.HasValue)
            return false;

        if (seconds == ushort.MaxValue)
            return false;

        return true;
    }

    public async Task<ushort?> GetSearchTime(bool cached = true) =>
        (ushort?) await this.GetPropertyValue(nameof(this.SearchTime),
                                              this._searchTimeMessage,
                                              SearchTimeValue,
                                              cached: cached);
}
