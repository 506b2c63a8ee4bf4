/*
 * Tests the client side of the GLM link against a TcpCom server that plays the analysis host.
 * HostSide starts the server on a free port, connects a BridgeApp and waits for its GLMConnect.
 * Tests then send requests and take the client's replies, in arrival order, from a blocking queue.
 * Data replies come from AcquireDirect connections built from small selection files that point at
 * sample folders. Some tests call AcquireHelper directly, without the link. Parallel runs are
 * turned off for the assembly, because these tests change process-wide state: Globals fields, the
 * logging event, the thread culture and open forms.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Windows.Forms;
using acQuireDirectClient;
using Acquire.Direct;
using TcpCom;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Plays the analysis host's side of the link with TcpCom's server.
    /// </summary>
    sealed class HostSide : IDisposable
    {
        /// <summary>
        /// The client's messages are read against this list of types, so a test that waits for a
        /// new reply type needs that type added here.
        /// </summary>
        static readonly Type[] Types = { typeof(GLMConnect), typeof(GLMGetViewListDone), typeof(GLMGetDataDone), typeof(GLMSendDataDone), typeof(GLMSendAttributesDone), typeof(GLMApplyAttributes) };
        public readonly TcpServer Server = new TcpServer();
        public readonly BridgeApp Client;
        /// <summary>
        /// Filled on the server's event thread and drained by Next on the test thread.
        /// </summary>
        readonly BlockingCollection<object> received = new BlockingCollection<object>();

        /// <summary>
        /// The constructor returns only after the GLMConnect handshake, so the first message a test
        /// sees is a reply to something it sent itself.
        /// </summary>
        public HostSide(Func<int, BridgeApp> makeClient = null)
        {
            int port = TcpComTests.FreePort();
            // The client's saved messages keep their namespaces, so they are read as they come.
            Server.OnMessageReceived += (o, e) => received.Add(Utilities.Utils.DeserializeGLMObjectFromString(e.XML, Types));
            // The server listens first, so that the client created next has something to connect
            // to.
            Server.StartAsync(port);
            Client = (makeClient ?? (p => new BridgeApp("127.0.0.1", p)))(port);
            Client.StartGLMClient();
            Next<GLMConnect>();
        }

        /// <summary>
        /// Waits up to 10 seconds for one message and fails if none arrives. It also fails if the
        /// message is not a T, so a reply arriving out of order shows up as a type mismatch.
        /// </summary>
        public T Next<T>()
        {
            Assert.True(received.TryTake(out object message, 10000), "no message from the client");
            return Assert.IsType<T>(message);
        }

        /// <summary>
        /// Closes the client end first, then stops and disposes the server.
        /// </summary>
        public void Dispose()
        {
            Client.Stop(true);
            Server.StopListener();
            Server.Dispose();
        }
    }

    public class ClientTests
    {
        /// <summary>
        /// The sample folders sit under the test's base directory.
        /// </summary>
        static readonly string Samples = Path.Combine(AppContext.BaseDirectory, "sample");

        /// <summary>
        /// Writes a temporary selection file: a mode line, the sample folder as a full path, an
        /// epsg line, and then one line per field spec exactly as given. For example,
        /// "Assays=Au_ppm|Numeric" becomes a line of its own. The EPSG code 32750 is what comes
        /// back as "WGS 84 S UTM Zone 50" in the data replies.
        /// </summary>
        static string Selection(string mode, string folder, params string[] fields)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sel");
            File.WriteAllText(path, $"mode={mode}\nfolder={Path.Combine(Samples, folder)}\nepsg=32750\n" + string.Join("\n", fields));
            return path;
        }

        /// <summary>
        /// Builds both ends by hand instead of using HostSide, so the raw first message can be
        /// deserialized and checked. It carries the client type and both protocol version numbers.
        /// The connected event and IsConnected are checked after that message arrives.
        /// </summary>
        [Fact]
        public void ConnectsAndSendsItsClientTypeAndProtocol()
        {
            int port = TcpComTests.FreePort();
            var connects = new BlockingCollection<MessageReceivedEventArgs>();
            using (var server = new TcpServer())
            using (var client = new BridgeApp("127.0.0.1", port))
            {
                server.OnMessageReceived += (o, e) => connects.Add(e);
                server.StartAsync(port);
                var linked = new ManualResetEventSlim();
                client.OnConnected += (o, e) => linked.Set();
                client.StartGLMClient();
                Assert.True(connects.TryTake(out var e1, 10000));
                var connect = e1.Deserialize<GLMConnect>();
                Assert.Equal("Acquire", connect.clientType);
                Assert.Equal(new Protocol().Version, connect.protocolVersion);
                Assert.Equal(new Protocol().MinorVersion, connect.protocolMinorVersion);
                Assert.True(linked.Wait(5000));
                Assert.True(client.IsConnected);
            }
        }

        /// <summary>
        /// With no connection and an empty view name, the reply is marked stateNull, has no columns
        /// or rows, and still carries a specialColumns object.
        /// </summary>
        [Fact]
        public void DataRequestWithNothingSelectedGetsEmptyReply()
        {
            using (var host = new HostSide())
            {
                host.Server.SendMessageAsync(new GLMGetData { viewName = "" });
                var reply = host.Next<GLMGetDataDone>();
                Assert.True(reply.stateNull);
                Assert.Empty(reply.columns ?? new xColumn[0]);
                Assert.Empty(reply.DRs ?? new xDR[0]);
                Assert.NotNull(reply.specialColumns);
                // An extraction that fails reaches the link's own error log, not the thread pool, and the link carries on.
                var errors = new BlockingCollection<string>();
                // Catches only error lines that mention a NullReferenceException; the spaces
                // around ERROR keep the match to the level field.
                Action<string> record = line => { if (line.Contains(" ERROR ") && line.Contains("NullReferenceException")) errors.Add(line); };
                Utilities.Logging.LineWritten += record;
                host.Client.acquireConnection = AcquireDirectFactory.CreateAcquireDirect().CreateConnection(Selection("Drillhole", "missing", "Assays=Au_ppm|Numeric"));
                // No GLMGetDataDone may come back before the next GLMSendDataDone, because Next
                // checks the type of the very next message. The later acknowledgement shows that
                // the link still answers after the failure.
                host.Server.SendMessageAsync(new GLMGetData { viewName = "holes" });
                host.Server.SendMessageAsync(GasDataLinkTests.Data("East"));
                host.Next<GLMSendDataDone>();
                // The handler is removed before the assert, so that a failing test cannot leave it
                // attached for later tests.
                Utilities.Logging.LineWritten -= record;
                Assert.Single(errors);
            }
        }

        /// <summary>
        /// Point rows start with the fixed identity and coordinate columns, followed by the
        /// requested fields in the order given. Each row comes back as one comma-joined string.
        /// </summary>
        [Fact]
        public void ReturnsPointSamples()
        {
            using (var host = new HostSide())
            {
                host.Client.acquireConnection = AcquireDirectFactory.CreateAcquireDirect().CreateConnection(Selection("Point", "points", "Assays=Au_ppm|Numeric", "Assays=Lith|Text"));
                host.Server.SendMessageAsync(new GLMGetData { viewName = "points" });
                var reply = host.Next<GLMGetDataDone>();
                Assert.Equal(new[] { "SampleID", "ProjectCode", "East", "North", "Elevation", "Au_ppm", "Lith" }, reply.columns.Select(c => c.aliasName));
                Assert.Equal(new[] { "Text", "Text", "Numeric", "Numeric", "Numeric", "Numeric", "Text" }, reply.columns.Select(c => c.type));
                Assert.Equal(new[] { "P001,ALPHA,500100,6950200,310,0.52,Granite", "P002,ALPHA,500150,6950260,312,1.75,Schist", "P003,BETA,501000,6951000,305,0.08,Granite" },
                    reply.DRs.Select(r => r.Value));
                Assert.Equal("SampleID", reply.specialColumns.id);
                Assert.Equal("WGS 84 S UTM Zone 50", reply.specialColumns.map_proj);
                Assert.False(reply.stateNull);
            }
        }

        /// <summary>
        /// Drillhole rows hold hole identity, the collar field, interval identity and depths, and
        /// midpoint coordinates, followed by the assay, geology and survey fields in the order
        /// requested.
        /// </summary>
        [Fact]
        public void ReturnsDrillholeIntervalsWithMidpointsGeologyAndSurvey()
        {
            using (var host = new HostSide())
            {
                host.Client.acquireConnection = AcquireDirectFactory.CreateAcquireDirect().CreateConnection(Selection("Drillhole", "drillholes",
                    "Collar=Driller|Text", "Assays=Au_ppm|Numeric", "Geology=Lith|Text", "Survey=Azimuth|Numeric", "Survey=Dip|Numeric"));
                host.Server.SendMessageAsync(new GLMGetData { viewName = "holes" });
                var reply = host.Next<GLMGetDataDone>();
                var aliases = reply.columns.Select(c => c.aliasName).ToList();
                Assert.Equal(new[] { "HoleID", "ProjectCode", "Driller", "SampleID", "DepthFrom", "DepthTo", "East", "North", "Elevation", "Au_ppm", "Lith", "Azimuth", "Dip" }, aliases);
                Assert.Equal(3, reply.DRs.Length);
                string[] first = reply.DRs[0].Value.Split(',');
                Assert.Equal(new[] { "DH001", "ALPHA", "Acme", "S001", "0", "10" }, first.Take(6));
                // 10 m down a hole dipping 60 degrees east: the midpoint is 2.5 m east and 4.33 m down.
                Assert.Equal(500002.5, double.Parse(first[6], CultureInfo.InvariantCulture), 6);
                Assert.Equal(6950000, double.Parse(first[7], CultureInfo.InvariantCulture), 6);
                Assert.Equal(300 - 5 * Math.Sin(Math.PI / 3), double.Parse(first[8], CultureInfo.InvariantCulture), 6);
                Assert.Equal(new[] { "0.12", "Saprolite", "90", "-60" }, first.Skip(9));
                Assert.Equal(new[] { "1.40", "Basalt", "90", "-60" }, reply.DRs[1].Value.Split(',').Skip(9));
                var special = reply.specialColumns;
                // Every special column names one of the columns returned.
                Assert.All(new[] { special.id, special.dh_group, special.dh_depth_from, special.dh_depth_to, special.map_east, special.map_north, special.map_elevation },
                    name => Assert.Contains(name, aliases));
                Assert.Equal("WGS 84 S UTM Zone 50", special.map_proj);
                // Numbers keep their points where the decimal separator is a comma.
                var culture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    // Runs the same extraction again under the German culture; it must produce
                    // strings identical to the reply produced before. The finally block restores
                    // the culture, so later tests on this thread are not affected.
                    Assert.Equal(reply.DRs.Select(r => r.Value), new AcquireHelper().GetData(host.Client.acquireConnection).DRs.Select(r => r.Value));
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }
            }
        }

        /// <summary>
        /// Called without any link. When the folder is missing, the columns are still listed, no
        /// rows come back, and the connection records exactly one error saying the folder does not
        /// exist.
        /// </summary>
        [Fact]
        public void PointModeCarriesOnWithNoRowsWhenTheDataCannotBeRead()
        {
            var connection = AcquireDirectFactory.CreateAcquireDirect().CreateConnection(Selection("Point", "missing", "Assays=Au_ppm|Numeric"));
            var reply = new AcquireHelper().GetData(connection);
            Assert.Empty(reply.DRs);
            Assert.Equal(new[] { "SampleID", "ProjectCode", "East", "North", "Elevation", "Au_ppm" }, reply.columns.Select(c => c.aliasName));
            Assert.Contains("does not exist", Assert.Single(connection.GetErrors()));
        }

        /// <summary>
        /// While Debug_ReturnMessagePath names a file, the client lists a single view, "Test Data",
        /// and answers GetData with the message stored in that file. The path is reset in finally,
        /// so later tests get normal behaviour.
        /// </summary>
        [Fact]
        public void TestMessageModeReturnsTheFilesMessage()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(file, "<GLMGetDataDone stateNull=\"false\"><columns><column><aliasName>Au</aliasName><type>Numeric</type></column></columns><DRs><DR>1.5</DR></DRs><specialColumns /></GLMGetDataDone>");
            Globals.Debug_ReturnMessagePath = file;
            try
            {
                using (var host = new HostSide())
                {
                    host.Server.SendMessageAsync(new GLMGetViewList());
                    Assert.Equal(new[] { "Test Data" }, host.Next<GLMGetViewListDone>().view);
                    host.Server.SendMessageAsync(new GLMGetData { viewName = "Test Data" });
                    var reply = host.Next<GLMGetDataDone>();
                    Assert.Equal("Au", Assert.Single(reply.columns).aliasName);
                    Assert.Equal("1.5", Assert.Single(reply.DRs).Value);
                }
            }
            finally
            {
                Globals.Debug_ReturnMessagePath = "";
            }
        }

        /// <summary>
        /// Pushed data and attributes are each acknowledged with their own Done message, even when
        /// no connection is set.
        /// </summary>
        [Fact]
        public void PushedDataAndAttributesAreAcknowledged()
        {
            using (var host = new HostSide())
            {
                host.Server.SendMessageAsync(GasDataLinkTests.Data("East"));
                host.Next<GLMSendDataDone>();
                host.Server.SendMessageAsync(GasDataLinkTests.Attributes());
                host.Next<GLMSendAttributesDone>();
            }
        }

        /// <summary>
        /// Row ids go out joined by commas with no spaces, with useGasState set.
        /// </summary>
        [Fact]
        public void SelectedRowIdsGoOutJoined()
        {
            using (var host = new HostSide())
            {
                host.Client.Send_ApplyAttributes(new List<int> { 3, 7, 12 });
                var apply = host.Next<GLMApplyAttributes>();
                Assert.Equal("3,7,12", apply.rowIDs);
                Assert.True(apply.useGasState);
            }
        }

        /// <summary>
        /// A view list request with a fresh messages folder brings up a MainForm. The test polls
        /// for it for up to 10 seconds (200 tries of 50 ms) and then clicks Cancel on the form's
        /// own thread through Invoke.
        /// </summary>
        [Fact]
        public void CancelledSelectionSendsNoViewAndIsSavedToTheMessagesFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Globals.SaveMessages = true;
            Globals.SaveMessagesFolder = folder;
            try
            {
                using (var host = new HostSide())
                {
                    host.Server.SendMessageAsync(new GLMGetViewList());
                    MainForm form = null;
                    for (int i = 0; i < 200 && form == null; i++, Thread.Sleep(50))
                        form = Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => f.Visible);
                    Assert.NotNull(form);
                    form.Invoke(new Action(() => ((Button)form.Controls.Find("btnCancel", true)[0]).PerformClick()));
                    Assert.Empty(host.Next<GLMGetViewListDone>().view ?? new string[0]);
                    // The search covers both the temp folder and the new folder. Any file whose
                    // path contains the folder's unique name and the reply type counts, and
                    // exactly one such file must exist.
                    string saved = Directory.GetFiles(Path.GetTempPath()).Concat(Directory.GetFiles(folder)).Single(f => f.Contains(Path.GetFileName(folder)) && f.Contains("GLMGetViewListDone"));
                    Assert.Contains("<GLMGetViewListDone", File.ReadAllText(saved));
                }
            }
            finally
            {
                Globals.SaveMessages = false;
            }
        }
    }
}
