namespace JalveLor.Exceptions;

/// <summary>
/// Some general extension methods.
/// </summary>
internal static class InternalErrorExtensions
{
    internal const string NoValueString = "<none>";

    /// <summary>
    /// Gets the safe string value.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="optionalValue">The optional value.</param>
    /// <returns></returns>
    public static string GetSafeStringValue<T>(this T? optionalValue) where T : struct
    {
        return optionalValue.HasValue ? optionalValue.Value.ToString() : NoValueString;
    }
}
