/*
 * Turns a request string into a RalretraElement for an IAlleZo device.
 */
using JalveLor.Linking;
using JalveLor.RalretraParser;

namespace JalveLor.AlleZo
{
    public interface IRalretraElementLookup
    {
        RalretraElement StringToRalretraElement(IAlleZo device, string request);
    }
}
