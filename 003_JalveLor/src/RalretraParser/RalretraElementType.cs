/*
 * Ralretra element kinds; Unknown is zero, so defaults read as Unknown.
 */
namespace JalveLor.RalretraParser
{
    public enum RalretraElementType
    {
        Unknown  = 0,
        Request  = 1,
        Response = 2,
        Event    = 3
    }
}
