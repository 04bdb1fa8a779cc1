using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using AppServer;
using ClientGateway.ServiceReference;
using Xunit;

namespace ClientGateway.Tests
{
    /// <summary>
    /// Each test calls AppServerProxy as a desktop client does, against the application server's
    /// stand-in opened in this process on a port of its own.
    /// </summary>
    public class AppServerProxyTests
    {
        /// <summary>
        /// Binding port 0 lets the operating system pick an unused loopback port. The listener is
        /// stopped right away so that the caller can bind that port itself.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Opens the stand-in behind a relay: the proxy connects to the relay's port, which passes its
        /// connections on to the stand-in. Once DropNextReply is set, the relay closes the proxy's
        /// connection when the server's next reply comes, as a network failure after the server has
        /// acted does.
        /// </summary>
        private sealed class Relay : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly ServiceHost host = new ServiceHost(typeof(AppServerStandIn));
            /// <summary>
            /// Volatile because the test thread sets the flag while the pump threads read and clear
            /// it.
            /// </summary>
            public volatile bool DropNextReply;

            public Relay()
            {
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                int serverPort = FreePort();
                // The stand-in listens on a port of its own, under the address the proxy calls.
                host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None),
                    "net.tcp://localhost:" + Port + "/IAppServerWcf", new Uri("net.tcp://localhost:" + serverPort + "/IAppServerWcf"));
                host.Open();
                Start(() =>
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        var server = new TcpClient("localhost", serverPort);
                        Start(() => Pass(client, server, false));
                        Start(() => Pass(server, client, true));
                    }
                });
            }

            public int Port { get; private set; }

            private static void Start(ThreadStart work)
            {
                // Background threads do not keep the test process alive. Catching everything stops
                // a closed socket or a stopped listener from ending the run with an unhandled
                // thread exception.
                new Thread(() => { try { work(); } catch (Exception) { } }) { IsBackground = true }.Start();
            }

            private void Pass(TcpClient from, TcpClient to, bool replies)
            {
                var buffer = new byte[65536];
                int read;
                // Read runs before the flag is tested, so when DropNextReply is set the chunk just
                // read from the server is thrown away, not forwarded. A reply that fits in one
                // 65536-byte read is therefore lost whole.
                while ((read = from.GetStream().Read(buffer, 0, buffer.Length)) > 0 && !(replies && DropNextReply))
                {
                    to.GetStream().Write(buffer, 0, read);
                }
                // The flag is cleared whenever a pump ends, so only one reply is dropped and later
                // connections pass normally.
                DropNextReply = false;
                // Closing the destination stands in for the network dropping. On the reply pump
                // this closes the proxy's connection, and the opposite pump then fails on its next
                // read.
                to.Close();
            }

            public void Dispose()
            {
                listener.Stop();
                host.Close();
            }
        }

        /// <summary>
        /// Fails the calling test unless ProgramLogin returns 0 for the fixed user and password.
        /// </summary>
        private static AppServerProxy LoggedIn(int port)
        {
            var proxy = new AppServerProxy();
            proxy.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            return proxy;
        }

        [Fact]
        public void LogIn()
        {
            int port = FreePort();
            object dataOut;
            string error;
            var host = AppServerStandIn.Open(port);
            using (var proxy = new AppServerProxy())
            {
                proxy.Set_Appserver("localhost", port.ToString());
                Assert.Equal(1, proxy.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
                Assert.Equal("Falta la clave", error);
                Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
                Assert.Equal(new object[] { "ana" }, (object[])dataOut);

                // With the host closed, the test expects the proxy to turn the transport failure
                // into code 1, a nonempty error and a dataOut of the integer 0. It expects neither
                // an exception nor null.
                host.Close();
                Assert.Equal(1, proxy.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
                Assert.Equal(0, dataOut);
                Assert.False(string.IsNullOrEmpty(error));
            }
        }

        [Fact]
        public void ProviderData()
        {
            using (var relay = new Relay())
            using (var proxy = LoggedIn(relay.Port))
            {
                var packet = new byte[] { 1, 2, 3 };
                int errorCount, recsOut;
                object owner = null, parameters = DBNull.Value;
                Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("Clientes", packet, -1, out errorCount, ref owner));
                Assert.Equal(0, errorCount);
                Assert.Equal(packet, proxy.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref owner));
                // DBNull.Value was passed in as the parameters, and the test expects it back as an
                // empty string.
                Assert.Equal("", parameters);
                // Names come back comma-joined and drawn from the shared static store, so other
                // tests' providers may also be listed.
                Assert.Contains("Clientes", ((string)proxy.AS_GetProviderNames()).Split(','));

                // The server applies the delta, then the connection drops before its reply comes:
                // the delta is not sent again.
                relay.DropNextReply = true;
                Assert.Throws<COMException>(() => proxy.AS_ApplyUpdates("Facturas", packet, -1, out errorCount, ref owner));
                Assert.Equal(packet, proxy.AS_GetRecords("Facturas", -1, out recsOut, 0, null, ref parameters, ref owner));
            }
        }

        [Fact]
        public void ProviderCommands()
        {
            int port = FreePort();
            using (AppServerStandIn.Open(port))
            using (var proxy = LoggedIn(port))
            {
                object owner = null, parameters = "id=7";
                proxy.AS_Execute("Pedidos", "update pedidos", ref parameters, ref owner);
                Assert.Equal("id=7", proxy.AS_GetParams("Pedidos", ref owner));
                var failure = Assert.Throws<COMException>(() => proxy.AS_Execute("Pedidos", "", ref parameters, ref owner));
                Assert.Equal("AS_Execute: falta el texto del comando", failure.Message);
            }
        }

        [Fact]
        public void Requests()
        {
            int port = FreePort();
            using (AppServerStandIn.Open(port))
            using (var proxy = LoggedIn(port))
            {
                object owner = null;
                Assert.Equal("", proxy.AS_DataRequest("Clientes", DBNull.Value));
                Assert.Equal("a|b", proxy.AS_DataRequest("Clientes", new object[] { "a", "b" }));
                // A plain string is not an array, and the test expects the proxy to refuse it with
                // a COMException.
                Assert.Throws<COMException>(() => proxy.AS_DataRequest("Clientes", "a"));
                Assert.Equal("fila", proxy.AS_RowRequest("Clientes", "fila", 1, ref owner));
            }
        }

        [Fact]
        public void BusinessCalls()
        {
            int port = FreePort();
            using (AppServerStandIn.Open(port))
            using (var proxy = LoggedIn(port))
            {
                object dataOut;
                string error;
                Assert.Equal(2, proxy.Generic(new object[] { "a", 1 }, out dataOut));
                Assert.Equal(new object[] { "a", 1 }, (object[])dataOut);
                Assert.Equal(1, proxy.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, (object[])dataOut);
                // Both ends run in this process on the same clock, so one minute either side is
                // ample.
                Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                proxy.ActualizarSalidas("P01");
                proxy.BuscarPathProgramaArreglo(new object[] { "nomina" }, "programas", "A", "ana", out dataOut);
                // Path.Combine is used on both sides, so the separator matches on any platform.
                Assert.Equal(new object[] { Path.Combine("programas", "nomina") }, (object[])dataOut);
                Assert.Equal(3, proxy.GenerarRMT(new object[] { "a", "b", "c" }));
                proxy.AsignaEmpresa(new object[] { "E01" });
                Assert.Equal(0, proxy.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                Assert.Equal(new object[] { "select 1" }, (object[])dataOut);
                Assert.Equal(1, proxy.EjecutarSQL(new object[] { "" }, out dataOut, out error));
                Assert.Equal("Falta el texto SQL", error);
            }
        }

        [Fact]
        public void Reconnect()
        {
            int port = FreePort();
            var host = AppServerStandIn.Open(port);
            void Restart()
            {
                host.Close();
                host = AppServerStandIn.Open(port);
            }
            try
            {
                using (var proxy = LoggedIn(port))
                {
                    int recsOut;
                    object dataOut, owner = null, parameters = DBNull.Value;
                    string error;
                    Restart();
                    // After a restart the test expects AS_GetRecords and EjecutarSQL to succeed.
                    // Since the new session had no login, success means a reconnect and login
                    // happened. "Reconexion" is stored by no test, so AS_GetRecords returns null.
                    Assert.Null(proxy.AS_GetRecords("Reconexion", -1, out recsOut, 0, "", ref parameters, ref owner));
                    Restart();
                    Assert.Equal(0, proxy.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                    Restart();
                    // Unlike the two calls before, AS_Execute and Generic are expected to raise
                    // COMException after a restart.
                    Assert.Throws<COMException>(() => proxy.AS_Execute("Reconexion", "update", ref parameters, ref owner));
                    Restart();
                    Assert.Throws<COMException>(() => proxy.Generic(new object[] { "a" }, out dataOut));

                    // The reconnect logs in with the last login's data, here a login that fails.
                    proxy.Set_Appserver("localhost", port.ToString());
                    Assert.Equal(1, proxy.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
                    Restart();
                    var failure = Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                    Assert.Equal("Falta la clave", failure.Message);
                }
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void CallBeforeSetAppserver()
        {
            object dataOut;
            string error;
            var proxy = new AppServerProxy();
            // No endpoint has been set, so the call is expected to raise COMException before any
            // connection exists.
            Assert.Throws<COMException>(() => proxy.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            int port = FreePort();
            using (AppServerStandIn.Open(port))
            {
                var proxy = LoggedIn(port);
                proxy.Dispose();
                // The server is still running, yet the test expects a call after Dispose to fail
                // rather than reconnect.
                Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());
            }
        }
    }
}
