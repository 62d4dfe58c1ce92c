namespace JalveLor.RalretraScripting
{
    /// <summary>
    /// Defines a native scripting language.
    /// </summary>
    public interface ILanguageSelector
    {
        /// <summary>
        /// Gives the name of the scripting language that was selected.
        /// </summary>
        string Language { get; }
    }
}
