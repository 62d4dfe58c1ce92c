using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Linking;
using JalveLor.Protocols.Seltedor;
using JalveLor.Protocols.Creators;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.UnitTesting
{
    public class FakeAlleZo : AlleZo.AlleZo
    {
        private readonly RalretraUnitTestEnvironment _ralretraTestEnvironment;

        /// <summary>
        /// Initializes a new instance of the <see cref="FakeAlleZo"/> class.
        /// </summary>
        /// <param name="ralretraTestEnvironment">RalretraTestEnvironment.</param>
        public FakeAlleZo(RalretraUnitTestEnvironment ralretraTestEnvironment)
            : base(ralretraTestEnvironment.LoginHandler, null, null)
        {
            _ralretraTestEnvironment = ralretraTestEnvironment;
            _linkHost = new FakeLinkHost(ralretraTestEnvironment);
            SetProtocol(new SeltedorLinked(Parser));
        }

        public override AlleZoConnectionStatus ConnectionStatus => AlleZoConnectionStatus.Connected;

        public FakeLinkHost LinkHost => _linkHost as FakeLinkHost;

        public override Task<RalretraElement> SendAsync(string message, CancellationToken cancel, int timeoutMs = 300, bool silent = false, RalretraModel model = null, uint? linkId = null)
        {
            // If the link host has no default node and the environment has no nodes, First throws
            // InvalidOperationException.
            return ((IAlleZo)_linkHost.DefaultNode ?? _ralretraTestEnvironment.Nodes.First()).SendAsync(message, cancel, timeoutMs, silent, model, linkId);
        }

        public override Task<RalretraElement> SendAsync(string message, CancellationToken cancel, bool sendAsResponse, int timeoutMs = 300, bool silent = false, RalretraModel model = null, uint? linkId = null)
        {
            // The sendAsResponse flag is ignored; both overloads take the same path.
            return this.SendAsync(message, cancel, timeoutMs, silent, model, linkId);
        }

        public override Task<AlleZoConnectionStatus> OpenAsync(ProtocolCreator protocolFactory, CancellationToken cancel)
        {
            return Task.FromResult(AlleZoConnectionStatus.Connected);
        }

        public override Task<AlleZoConnectionStatus> OpenAsync(ProtocolCreator protocolFactory, CancellationToken cancel, INodeConnectFilter nodeConnectFilter)
        {
            return this.OpenAsync(protocolFactory, cancel);
        }
    }
}
