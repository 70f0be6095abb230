using System.IO;
using System.Net;
using System.Net.Sockets;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Stubs.ApiStub;

namespace JALVINO.Mall.Service.Tests
{
    /// <summary>
    /// Starts the stand-in once, on a free port of 127.0.0.1, with its data.json.
    /// </summary>
    public static class TestStub
    {
        public static readonly StubServer Server;

        private static readonly int _port;

        static TestStub()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new StubServer(Path.Combine(Path.GetDirectoryName(typeof(TestStub).Assembly.Location), "data.json"));
            Server.Start(_port);
        }

        /// <summary>
        /// Points both test addresses at the stand-in.
        /// </summary>
        public static void Use()
        {
            MSConfig.Settings["TestApiBase"] = "http://127.0.0.1:" + _port;
            MSConfig.Settings["TestStoreUrl"] = "http://127.0.0.1:" + _port + "/OperAtion/T?operation=UpdateAwardVipNum";
        }
    }
}
