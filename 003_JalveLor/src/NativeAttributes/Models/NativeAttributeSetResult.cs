/*
 * Result type for setting native attributes; it adds no members of its own to BaseResult.
 */
namespace JalveLor.NativeAttributes.Models;

public class NativeAttributeSetResult: BaseResult
{


}
