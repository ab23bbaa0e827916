// Stand-in for the game server: `dotnet run --project stubs/GameServer -- PORT` serves it until killed.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new Server();
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 8080);
            Console.WriteLine("Game server stand-in listening on port " + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
