/*
 * Ralretra definition parameters: a file name and a hash.
 */
namespace JalveLor.AlleZo
{
    public enum RalretraDefinitionParameter
    {
        FileName,
        Hash,
    }
}
