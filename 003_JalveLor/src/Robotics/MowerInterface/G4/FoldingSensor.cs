/*
 * Reports whether the folding sensor node says it is lifted, by reading the lifted field of a
 * DeckSensorRaw.IsLifted() call through SendHelper. Every call goes to the node given to the
 * constructor, and null means no value was read.
 */
#region References

using System;
using System.Threading.Tasks;

#endregion

namespace JalveLor.Robotics.MowerInterface.G4;

public class FoldingSensor : NoCacheComponentBase, IFoldingSensor
{
    // Messages (ProtoJSON)
    private const string FoldingSensorIsFoldedMessage = "DeckSensorRaw.IsLifted()";

    // Return values (ProtoJSON)
    private const string FoldingSensorIsFoldedValue = "lifted";

    private readonly MowerNode _foldingSensorNode;

    public FoldingSensor(SendHelper sendHelper, MowerNode foldingSensorNode, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper)
    {
        _foldingSensorNode = foldingSensorNode;
    }

    public async Task<bool?> GetIsFolded(bool cached = true)
    {
        return await SendHelper.Get<bool?>(FoldingSensorIsFoldedMessage, FoldingSensorIsFoldedValue, _foldingSensorNode);
    }
}
