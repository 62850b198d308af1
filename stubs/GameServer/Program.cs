// Console entry of the game's server stand-in: ports from the arguments, prints the URLs and runs until
// standard input closes or reads "quit" ("reset" empties the store), or until killed with --no-stdin.
// Usage: GameServer [--http 18080] [--tcp 18081] [--udp 18082] [--tables DIR] [--pad BYTES] [--no-stdin]
using System;
using System.Threading;

namespace GameServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            int http = 18080;
            string tables = null;
            bool noStdin = false;
            var settings = new ServerSettings();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--http": http = int.Parse(args[++i]); break;
                    case "--tcp": settings.TcpPort = int.Parse(args[++i]); break;
                    case "--udp": settings.UdpPort = int.Parse(args[++i]); break;
                    case "--tables": tables = args[++i]; break;
                    case "--pad": settings.BundlePadBytes = int.Parse(args[++i]); break;
                    case "--no-stdin": noStdin = true; break;
                    default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
                }
            }
            var server = new Server(tables) { Settings = settings, Log = Console.WriteLine };
            server.Reset();
            server.Start(http);
            Console.WriteLine("game API     " + server.HttpBase + "/game");
            Console.WriteLine("version      " + server.HttpBase + "/version.xml");
            Console.WriteLine("bundles      " + server.HttpBase + "/bundles/bundles (tables from " + (server.TablesDir ?? "nowhere") + ")");
            Console.WriteLine("outside hosts ip.taobao.com, 50r.cn, api.wwei.cn -> 127.0.0.1:" + server.HttpPort);
            Console.WriteLine("match (LightNet) handed out as " + settings.GameHost + ":" + settings.TcpPort + " tcp, " + settings.UdpPort + " udp");
            if (noStdin)
                Thread.Sleep(Timeout.Infinite);
            for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
                if (line.Trim() == "reset") server.Reset();
            server.Stop();
            return 0;
        }
    }
}
