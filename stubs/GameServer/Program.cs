// Stands in for the game's HTTP server: starts GameServer.Server on 127.0.0.1 with the data/ beside the program
// and serves until the process is killed. Option: --port N (default 3025, 0 = any free port).
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 3025;
            if (args.Length != 0 && (args.Length != 2 || args[0] != "--port" || !int.TryParse(args[1], out port)))
            {
                Console.Error.WriteLine("usage: GameServer [--port N]");
                return 2;
            }
            Server server = new Server { Log = Console.WriteLine };
            server.Start(port);
            Console.WriteLine("Game server stand-in listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
