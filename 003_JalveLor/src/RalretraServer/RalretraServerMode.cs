/*
 * Ralretra server modes; Normal is zero and therefore the default.
 */
namespace JalveLor.RalretraServer
{
    public enum RalretraServerMode
    {
        Normal,
        Http,
    }
}
