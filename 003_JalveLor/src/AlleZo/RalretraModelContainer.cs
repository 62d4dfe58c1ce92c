/*
 * Parses request text with the model named by the device, passing link id 0. Parser must be set
 * first, or the call throws.
 */
using JalveLor.RalretraParser;

namespace JalveLor.AlleZo
{
    public class RalretraModelContainer : IRalretraElementLookup
    {
        public IParser? Parser { get; set; }

        public RalretraElement StringToRalretraElement (IAlleZo device, string request)
        {
            var model = Parser!.GetModel(device.ModelName);
            return Parser.StringToRalretraElement(request, model, 0);
        }
    }
}
