// Stand-in for the game's server (ServerManager.URL): answers the game's modes from memory.
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string p = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
            int port = string.IsNullOrEmpty(p) ? 8642 : int.Parse(p);
            Server s = new Server(Path.Combine(AppContext.BaseDirectory, "products.json"));
            Console.WriteLine("game server stand-in on 127.0.0.1:" + s.Start(port));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
