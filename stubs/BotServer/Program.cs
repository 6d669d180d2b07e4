// Stand-in for the Telegram bot server: the console start. Usage: BotServer [port=8090] [sqlite file]
using System;
using System.Threading;

namespace BotServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            using var host = BotServerHost.Start(port, args.Length > 1 ? args[1] : null);
            Console.WriteLine($"Bot server stand-in listening on {host.BaseUrl}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
