/*
 * Reads one indexed search time statistic. The fixed index is formatted into a
 * Statistics.GetSearchTime command, and the searchTime field comes back as a nullable ushort. An
 * item counts as existing when that read returns a value.
 */
using System;
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface.G4
{
  public class SearchTimeItem: NoCacheComponentBase, ISearchTimeItem
  {
    private const string SearchTimeMessage = "Statistics.GetSearchTime(index:{0})";
    private const string SearchTimeValue = "searchTime";

    public SearchTimeItem(byte index, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper)
    {
      Index = index;
    }

    public byte Index { get; }

    public async Task<bool> CheckItemExists(bool cached = true) => await GetSearchTime(cached) != null;

    public async Task<ushort?> GetSearchTime(bool cached = true)
      => await SendHelper.Get<ushort?>(string.Format(SearchTimeMessage, Index), SearchTimeValue);
  }
}
