namespace JalveLor.NativeAttributes.Models;

/// <summary>
/// Outcome of a native-attribute operation: Success, or the Error text telling why not.
/// </summary>
public class BaseResult
{
    public bool Success { get; set; }

    public string Error { get; set; }
}
