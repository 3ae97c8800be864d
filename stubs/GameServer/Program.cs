// Runs the game server stand-in on 127.0.0.1:PORT (default 5080) until it is stopped (Ctrl+C).
using System;
using System.Threading;
using GameServerStandIn;

public static class Program
{
    public static void Main(string[] args)
    {
        using (PlayerGroupServer server = new PlayerGroupServer(args.Length > 0 ? int.Parse(args[0]) : 5080))
        {
            Console.WriteLine("game server stand-in on http://127.0.0.1:" + server.Port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
