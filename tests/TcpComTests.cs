/*
 * Runs the TcpCom server and client over loopback: typed GLM messages both ways, conversion
 * between .NET-style and Java-style XML, and a server that serves one client at a time. Event
 * handlers push into BlockingCollections, so the test thread waits with timeouts instead of racing
 * the callbacks. Each test gets its port from FreePort.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using TcpCom;
using Xunit;

namespace Tests
{
    public class TcpComTests
    {
        /// <summary>
        /// Binding port 0 lets the OS choose a free port; the listener is stopped so the port
        /// number can be reused by the test.
        /// </summary>
        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void ClientAndServerExchangeTypedMessagesBothWays()
        {
            int port = FreePort();
            var atServer = new BlockingCollection<MessageReceivedEventArgs>();
            var atClient = new BlockingCollection<MessageReceivedEventArgs>();
            var connected = new ManualResetEventSlim();
            using (var server = new TcpServer())
            using (var client = new TcpCom.TcpClient())
            {
                server.OnMessageReceived += (o, e) => atServer.Add(e);
                client.OnMessageReceived += (o, e) => atClient.Add(e);
                client.ServerConnected += (o, e) => connected.Set();
                server.StartAsync(port);
                client.ConnectAsync("127.0.0.1", port);
                // Nothing is sent until the client reports the connection, waiting up to 5 s.
                Assert.True(connected.Wait(5000));

                client.SendMessageAsync(new GLMConnect { clientType = "Acquire", protocolVersion = "0.2" });
                client.SendMessageAsync(new GLMGetViewList());
                Assert.True(atServer.TryTake(out var first, 5000));
                Assert.True(atServer.TryTake(out var second, 5000));
                // Messages travel without the xmlns:xsi declaration.
                Assert.DoesNotContain("xmlns:xsi", first.XML);
                // Among the candidate types, the one matching the root element (GLMConnect) is
                // chosen, whatever its position in the list.
                var connect = (GLMConnect)first.Deserialize(typeof(GLMGetData), typeof(GLMConnect));
                Assert.Equal("Acquire", connect.clientType);
                Assert.Equal("0.2", connect.protocolVersion);
                // No candidate matches a GLMGetViewList root, so the result is null.
                Assert.Null(second.Deserialize(typeof(GLMConnect), typeof(GLMGetData)));

                server.SendMessageAsync(new GLMConnectDone { connectionOK = true, ServerVersion = "0.2" });
                Assert.True(atClient.TryTake(out var reply, 5000));
                Assert.True(reply.Deserialize<GLMConnectDone>().connectionOK);
            }
        }

        [Fact]
        public void StyleConversionDropsAndRestoresNamespaces()
        {
            string net = "<?xml version=\"1.0\"?><GLMGetData xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" viewName=\"v\"><Inner/></GLMGetData>";
            string java = XmlHelper.XmlToJavaStyle(typeof(GLMGetData), net, true);
            // The xsi declaration is dropped and the child element's first letter is lowered
            // (Inner to inner). The root name and its other attributes are kept.
            Assert.Equal("<?xml version=\"1.0\"?><GLMGetData viewName=\"v\"><inner/></GLMGetData>", java);
            string back = XmlHelper.XmlToNetStyle(typeof(GLMGetData), java, true, true);
            // Converting back inserts the namespace right after the root name, hence the double
            // space, and restores "Inner".
            Assert.StartsWith("<GLMGetData  xmlns:xsi=", back);
            Assert.Contains("<Inner/></GLMGetData>", back);
            // A root with no attributes left gets its namespaces back too, so xsi-prefixed attributes stay bound.
            System.Xml.Linq.XDocument.Parse(XmlHelper.XmlToNetStyle(typeof(GLMGetViewListDone), "<GLMGetViewListDone><view xsi:nil=\"true\"/></GLMGetViewListDone>"));
        }

        [Fact]
        public void ServerServesOneClientAtATimeAndFreesItsPortWhenDisposed()
        {
            int port = FreePort();
            var atFirst = new BlockingCollection<string>();
            var atSecond = new BlockingCollection<string>();
            using (var server = new TcpServer())
            {
                server.StartAsync(port);
                var first = new TcpCom.TcpClient();
                var firstUp = new ManualResetEventSlim();
                first.ServerConnected += (o, e) => firstUp.Set();
                first.OnMessageReceived += (o, e) => atFirst.Add(e.XML);
                first.ConnectAsync("127.0.0.1", port);
                Assert.True(firstUp.Wait(5000));
                // Gives the server time to take the first client before the second one connects.
                Thread.Sleep(200);
                using (var second = new TcpCom.TcpClient())
                {
                    second.OnMessageReceived += (o, e) => atSecond.Add(e.XML);
                    second.ConnectAsync("127.0.0.1", port);
                    Thread.Sleep(500);
                    // Ten messages, 30 ms apart, are all expected at the first client and none at
                    // the second.
                    for (int i = 0; i < 10; i++, Thread.Sleep(30))
                        server.SendMessageAsync(new GLMGetViewList());
                    Thread.Sleep(500);
                    Assert.Equal(10, atFirst.Count);
                    Assert.Empty(atSecond);
                    // Once the first client has gone, the waiting one is served.
                    first.Dispose();
                    Thread.Sleep(500);
                    // After the first client is disposed, the queued second client is expected to
                    // receive the next message.
                    server.SendMessageAsync(new GLMGetViewList());
                    Assert.True(atSecond.TryTake(out _, 5000));
                }
            }
            // Start throws if the port is still held, so this checks that disposing the server
            // released it.
            var again = new TcpListener(IPAddress.Any, port);
            again.Start();
            again.Stop();
        }
    }
}
