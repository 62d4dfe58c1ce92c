/*
 * Controls headlights that support themes, and sends every command to the motor-control-front
 * node. Single lights are switched with LED mode commands, whose index comes from ConvertToInt.
 * Themes go through Headlights.SetTheme and Headlights.GetTheme, and the dictionary passed to the
 * constructor translates between HeadlightTheme values and device ids in both directions. SetTheme
 * and GetTheme therefore only round-trip for themes that the dictionary contains.
 */
using JalveLor.Robotics.MowerInterface.Enumerations;
using System.Threading.Tasks;
using static JalveLor.Robotics.MowerInterface.SendHelper;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Diagnostics.CodeAnalysis;
using JalveLor.Robotics.MowerInterface.Events;

namespace JalveLor.Robotics.MowerInterface.G4;

[SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "Required for G4 mower")]
public class HeadlightsWithTheme(SendHelper sendHelper, Dictionary<HeadlightTheme, int> defaultThemeDictionary, MowerNode motorControlFrontNode) : NoCacheComponentBase(sendHelper), IHeadlights
{
    private const string HeadlightStateOn = "1";
    private const string HeadlightStateOff = "0";
    private const string HeadlightMessage = "LED.SetMode(index: {0}, mode:{1})";
    private const string HeadlightSetThemeMessage = "Headlights.SetTheme(theme: {0})";
    private const string GetHeadlightThemeMessage = "Headlights.GetTheme()";
    private const string GetHeadlightThemeValue = "theme";
    private readonly MowerNode _motorControlFrontNode = motorControlFrontNode;
    private readonly Dictionary<HeadlightTheme, int> _defaultThemeDictionary = defaultThemeDictionary;

    public bool HasTheme => true;

    public async Task SetOn(HeadLightIndex index = HeadLightIndex.RightHeadlightWhite)
    {
        await SendHelper.ExecFunction(string.Format(HeadlightMessage, ConvertToInt(index), HeadlightStateOn), _motorControlFrontNode);
    }

    public async Task SetOff(HeadLightIndex index = HeadLightIndex.RightHeadlightWhite)
    {
        await SendHelper.ExecFunction(string.Format(HeadlightMessage, ConvertToInt(index), HeadlightStateOff), _motorControlFrontNode);
    }

    public async Task SetTheme(HeadlightTheme theme = HeadlightTheme.HeadlightsSolidOrange)
    {
        // A theme missing from the dictionary is sent as id 0 instead of raising an error.
        var themeId = 0;
        if(_defaultThemeDictionary.TryGetValue(theme, out var themeIdValue))
        {
            themeId = themeIdValue;
        }
        await SendHelper.ExecFunction(string.Format(HeadlightSetThemeMessage, themeId), _motorControlFrontNode);
    }

    public async Task<HeadlightTheme> GetTheme()
    {
        var theme = await SendHelper.GetNullableInt32(GetHeadlightThemeMessage, GetHeadlightThemeValue, _motorControlFrontNode, false);
        // A null reply maps to HeadlightsSolidOrange. Otherwise the first entry whose id equals
        // the reply wins. If no entry matches, FirstOrDefault yields a default pair, so the result
        // is the HeadlightTheme whose underlying value is 0.
        return theme is null? HeadlightTheme.HeadlightsSolidOrange: _defaultThemeDictionary.FirstOrDefault(x => x.Value == theme).Key;
    }

    /// <summary>
    /// Maps each light to its LED index: RightHeadlightWhite is 0, RightHeadlightOrange 1,
    /// LeftHeadlightWhite 2 and LeftHeadlightOrange 3. Any other value falls back to 0, which is
    /// the same light as RightHeadlightWhite.
    /// </summary>
    public int ConvertToInt(HeadLightIndex index)
    {
        return index switch
        {
            HeadLightIndex.RightHeadlightWhite => 0,
            HeadLightIndex.RightHeadlightOrange => 1,
            HeadLightIndex.LeftHeadlightWhite => 2,
            HeadLightIndex.LeftHeadlightOrange => 3,
            _ => 0
        };
    }

    public Task<bool?> GetAvailable(bool cached = true)
    {
        throw new NotImplementedException();
    }
}
