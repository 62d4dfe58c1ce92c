using NLog;

namespace JalveLor.Format
{
}
