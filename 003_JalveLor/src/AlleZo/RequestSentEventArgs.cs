using JalveLor.RalretraParser;

namespace JalveLor.AlleZo
{
    /// <summary>
    /// A request handed to the UI after it was sent.
    /// </summary>
    public class RequestSentEventArgs : AlleZoUiEventArgs
    {
        internal RequestSentEventArgs(RalretraElement request)
        {
            Request = request;
        }

        public RalretraElement Request { get; }
    }
}
