using System;

namespace JalveLor.Robotics.MowerInterface.G4
{
  public class SearchTimeItem: NoCacheComponentBase, ISearchTimeItem
  {
    /// <summary>
    /// cacheEnabled and expiresAfter are accepted but not used; the base class does no caching.
    /// </summary>
    public SearchTimeItem(byte index, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper)
    {
      Index = index;
    }

    public byte Index { get; }
  }
}
