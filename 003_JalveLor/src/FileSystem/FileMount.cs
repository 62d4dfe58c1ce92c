using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NLog;

namespace JalveLor.FileSystem
{
}
