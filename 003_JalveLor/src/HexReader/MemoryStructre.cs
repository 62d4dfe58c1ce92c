using JalveLor.RalretraParser;
namespace JalveLor.HexReader
{
}
