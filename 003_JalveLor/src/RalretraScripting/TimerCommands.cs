using JalveLor.Interfaces;
using JalveLor.RalretraParser;
using JalveLor.AlleZo;
using JalveLor.Statistics;
using JalveLor.Bundle;
using JalveLor.TestSuite;
using NLog;

namespace JalveLor.RalretraScripting
{
}
