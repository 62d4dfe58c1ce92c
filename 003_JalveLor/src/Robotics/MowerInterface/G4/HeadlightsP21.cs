/*
 * Drives the two headlights of a mower that has no headlight themes, sending LED mode commands to
 * the main node through the shared SendHelper. SetOn and SetOff each send two commands in a fixed
 * order, left index first and then right. Both lights change together whatever HeadLightIndex is
 * passed in. HasTheme reports false for this component.
 */
using JalveLor.Robotics.MowerInterface.Enumerations;
using System.Threading.Tasks;
using static JalveLor.Robotics.MowerInterface.SendHelper;
using System;
using System.Diagnostics.CodeAnalysis;

namespace JalveLor.Robotics.MowerInterface.G4;

[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Interface requirement")]
[SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "Required for G4 mower")]
#pragma warning disable CA1822
public class HeadlightsP21 : NoCacheComponentBase, IHeadlights
{
    private const string HeadlightStateOn = "1";
    private const string HeadlightStateOff = "0";
    private const string LeftHeadlightIndex = "2";
    private const string RightHeadlightIndex = "3";
    /// <summary>
    /// Format takes the light index and then the mode, so switching the left light on produces
    /// LED.SetMode(index: 2, mode:1).
    /// </summary>
    private const string HeadlightMessage = "LED.SetMode(index: {0}, mode:{1})";
    private readonly MowerNode _mainNode;
    public HeadlightsP21(SendHelper sendHelper, MowerNode mainNode) : base(sendHelper)
    {
        _mainNode = mainNode;
    }

    public bool HasTheme => false;

    public async Task SetOn(HeadLightIndex index = HeadLightIndex.RightHeadlightWhite)
    {
        // The two commands are awaited in sequence, so the right-light command starts only after
        // the left one has finished.
        await SendHelper.ExecFunction(string.Format(HeadlightMessage, LeftHeadlightIndex, HeadlightStateOn), _mainNode);
        await SendHelper.ExecFunction(string.Format(HeadlightMessage, RightHeadlightIndex, HeadlightStateOn), _mainNode);
    }

    public async Task SetOff(HeadLightIndex index = HeadLightIndex.RightHeadlightWhite)
    {
        await SendHelper.ExecFunction(string.Format(HeadlightMessage, LeftHeadlightIndex, HeadlightStateOff), _mainNode);
        await SendHelper.ExecFunction(string.Format(HeadlightMessage, RightHeadlightIndex, HeadlightStateOff), _mainNode);
    }

    public Task<bool?> GetAvailable(bool cached = true)
    {
        throw new NotImplementedException();
    }

    public Task<HeadlightTheme> GetTheme()
    {
        throw new NotImplementedException();
    }

    public Task SetTheme(HeadlightTheme theme = HeadlightTheme.HeadlightsSolidOrange)
    {
        throw new NotImplementedException();
    }
}
