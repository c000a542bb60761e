/*
 * Starts the in-process server on a free loopback port with a new temporary data folder, and stops
 * it on Dispose. Tests use it directly or as a class fixture.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace DorriRo.Tests
{
    // The server stand-in started in-process on a free port with a fresh data folder.
    public class TestServer : IDisposable
    {
        public readonly Stubs.Server Server = new Stubs.Server();
        public readonly string Url, DataDir = Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N"));

        public TestServer()
        {
            // Port 0 lets the operating system choose a free port. The listener is stopped before
            // the server binds that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server.Start(port, DataDir);
            // Url ends with a slash, so callers append paths such as software/latest directly.
            Url = "http://127.0.0.1:" + port + "/";
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }
}
