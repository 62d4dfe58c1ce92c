using JalveLor.Linking;
using JalveLor.RalretraParser;

namespace JalveLor.AlleZo
{
    /// <summary>
    /// A response handed to the UI; silent responses go only to AnyResponseReceived.
    /// </summary>
    public class ResponseReceivedEventArgs : AlleZoUiEventArgs
    {
        internal ResponseReceivedEventArgs(INode source, RalretraElement element, bool silent)
        {
            Source = source;
            Element = element;
            Silent = silent;
        }

        public INode Source { get; }

        public RalretraElement Element { get; }

        public bool Silent { get; }
    }
}
