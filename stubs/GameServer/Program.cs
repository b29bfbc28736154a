// Stands in for the game's HTTP server: starts GameServer.Server on 127.0.0.1 and serves until the process is
// killed. Options: --port N (default 3025, 0 = any free port), --data DIR (default data/ beside the program),
// --seed N (chest draws; default 1).
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 3025, seed = 1;
            string data = null;
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (value == null || (args[i] == "--port" ? !int.TryParse(value, out port) : args[i] == "--seed" ? !int.TryParse(value, out seed) : args[i] != "--data"))
                {
                    Console.Error.WriteLine("usage: GameServer [--port N] [--data DIR] [--seed N]");
                    return 2;
                }
                data = args[i] == "--data" ? value : data;
            }
            Server server = new Server(data, seed) { Log = Console.WriteLine };
            server.Start(port);
            Console.WriteLine("Game server stand-in listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
