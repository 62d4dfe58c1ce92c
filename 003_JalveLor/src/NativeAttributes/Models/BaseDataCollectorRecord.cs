namespace JalveLor.NativeAttributes.Models;

/// <summary>
/// Base of the data-collector records, each carrying one parsed attribute or element.
/// </summary>
public class BaseDataCollectorRecord
{
}
