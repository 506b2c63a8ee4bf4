// Stand-in for the analysis host: the desktop program that starts the client and serves the
// link on a TCP port. It listens on the given port, answers the client's GLMConnect with a
// GLMConnectDone, and takes typed commands:
//   viewlist         sends GLMGetViewList and prints the views returned
//   getdata <view>   sends GLMGetData and prints the returned columns, special columns and rows as CSV
//   quit             ends it
using TcpCom;

namespace Host
{
    static class Program
    {
        static readonly Type[] Replies = { typeof(GLMConnect), typeof(GLMGetViewListDone), typeof(GLMGetDataDone) };

        static int Main(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: Host <port>");
                return 2;
            }
            var server = new TcpServer();
            server.ClientConnected += (o, ip) => Console.WriteLine($"client connected from {ip}");
            server.ClientDisconnected += (o, ip) => Console.WriteLine("client disconnected");
            server.OnMessageReceived += (o, e) => Received(server, Utilities.Utils.DeserializeGLMObjectFromString(e.XML, Replies));
            server.StartAsync(port);
            Console.WriteLine($"host listening on port {port}");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                if (words[0] == "quit")
                    break;
                if (words[0] == "viewlist")
                    server.SendMessageAsync(new GLMGetViewList());
                else if (words[0] == "getdata")
                    server.SendMessageAsync(new GLMGetData { viewName = words.Length > 1 ? words[1] : "" });
                else if (words[0].Length > 0)
                    Console.WriteLine("commands: viewlist, getdata <view>, quit");
            }
            server.StopListener();
            server.Dispose();
            return 0;
        }

        static void Received(TcpServer server, object message)
        {
            switch (message)
            {
                case GLMConnect connect:
                    Console.WriteLine($"connect: client {connect.clientType}, protocol {connect.protocolVersion}/{connect.protocolMinorVersion}");
                    var protocol = new Protocol();
                    server.SendMessageAsync(new GLMConnectDone { connectionOK = true, ServerVersion = protocol.Version, ServerMinorVersion = protocol.MinorVersion });
                    break;
                case GLMGetViewListDone views:
                    Console.WriteLine("views: " + string.Join(", ", views.view ?? new string[0]));
                    break;
                case GLMGetDataDone data:
                    var special = data.specialColumns ?? new xSpecialColumns();
                    Console.WriteLine($"data: stateNull={data.stateNull}, {data.DRs?.Length ?? 0} rows");
                    Console.WriteLine("special columns: " + string.Join(", ", typeof(xSpecialColumns).GetProperties()
                        .Where(p => p.GetValue(special) != null).Select(p => $"{p.Name}={p.GetValue(special)}")));
                    Console.WriteLine(string.Join(",", (data.columns ?? new xColumn[0]).Select(c => c.aliasName)));
                    foreach (var row in data.DRs ?? new xDR[0])
                        Console.WriteLine(row.Value);
                    break;
                default:
                    Console.WriteLine("unknown message");
                    break;
            }
        }
    }
}
