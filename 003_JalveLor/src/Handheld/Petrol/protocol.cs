using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using NLog;
using JalveLor.Handheld.Petrol.Service;
using JalveLor.Interfaces;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Handheld.Petrol
{
}
