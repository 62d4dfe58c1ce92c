/*
 * Stores a settable language string as an ILanguageSelector implementation.
 */
namespace JalveLor.RalretraScripting;

public class LanguageSelector : ILanguageSelector
{
    public string Language { get; set; }
}
