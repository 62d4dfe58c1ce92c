/*
 * Ways to write native attributes; IAlleZo.SetAttributes defaults to Set.
 */
namespace JalveLor.AlleZo
{
    public enum NativeAttributesSetMethod
    {
        Set,
        SetApply,
        SetAdd
    }
}
