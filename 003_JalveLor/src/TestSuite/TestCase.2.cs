using JalveLor.Interfaces;
using JalveLor.Linking;
using JalveLor.Statistics;
using JalveLor.TestSuite;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using JalveLor.Format;

namespace JalveLor.TestSuite
{
}
