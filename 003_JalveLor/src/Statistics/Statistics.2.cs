using NLog;
using JalveLor.Format;
using JalveLor.AlleZo;
using JalveLor.Bundle;
using System.IO.Compression;
using JalveLor.TestSuite;
using JalveLor.FileSystem;

namespace JalveLor.Statistics
{
}
