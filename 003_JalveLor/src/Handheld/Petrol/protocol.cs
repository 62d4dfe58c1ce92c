using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using NLog;
using JalveLor.Handheld.Battery.Service;
using JalveLor.Handheld.Petrol.Service;
using JalveLor.Interfaces;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using JalveLor.Handheld.Petrol.Model;

namespace JalveLor.Handheld.Petrol
{
}
