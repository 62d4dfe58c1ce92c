using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using JalveLor.Interfaces;
using JalveLor.RalretraParser;
using JalveLor.AlleZo;
using JalveLor.RalretraScripting;
using JalveLor.Bundle;
using JalveLor.Handheld.Petrol.Ehv;
using JalveLor.Cpms;
using static JalveLor.Cpms.CpmsScriptObject;
using JalveLor.Statistics;
using JalveLor.Linking;
using NLog;
using Microsoft.AspNetCore.SignalR.Client;

namespace JalveLor.TestSuite
{
}
