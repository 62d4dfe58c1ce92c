/*
 * Creates samplers over watches kept in a Watches collection and removes each watch from that
 * collection once it ends. The overload without a device uses the one passed to the constructor.
 */
using System;
using JalveLor.Interfaces;
using JalveLor.AlleZo;

namespace JalveLor.Watches
{
    public class Samplers : ISamplers
    {
        private readonly IAlleZo _defaultDevice;
        private readonly Watches _watches;

        public Samplers(IAlleZo alleZo, IRalretraElementLookup lookup)
        {
            _defaultDevice = alleZo;
            _watches = new Watches(alleZo, lookup);
        }

        public ISampler Add(string ralretraCommand, int interval, int duration)
        {
            return Add(ralretraCommand, _defaultDevice, interval, duration);
        }

        public ISampler Add(string ralretraCommand, IAlleZo device, int interval, int duration)
        {
            // The watch is created with an interval of 500, and Sampler then calls Start with the
            // requested interval.
            var watch = _watches.Add(ralretraCommand, device, 500);
            watch.WatchEnded += HandleWatchEnded;
            return new Sampler(watch, interval, duration);
        }

        private void HandleWatchEnded(object sender, EventArgs e)
        {
            _watches.Remove(sender as Watch);
        }
    }
}
