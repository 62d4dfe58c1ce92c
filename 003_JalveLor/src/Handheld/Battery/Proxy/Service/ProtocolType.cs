/*
 * Numbers the battery proxy's protocols, with NoProtocol set apart at 99.
 */
using System.IO.Ports;
using NLog;
using JalveLor.Interfaces;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using JalveLor.Handheld.Battery.G1HedgeTrimmer.Service;
using JalveLor.Handheld.Battery.G2.Service;
using JalveLor.Handheld.Battery.G4.Service;

namespace JalveLor.Handheld.Battery.Proxy.Service
{
    public enum ProtocolType
    {
        G1HedgeTrimmer = 1,
        /// <summary>
        /// Implicitly 2; G4 is set to 4, so no member takes 3.
        /// </summary>
        G2,
        G4 = 4,
        NoProtocol = 99
    }
}
