// Stands in for the tracking server the app talks to: starts TrackingServer on 127.0.0.1 (--port, default 5080)
// and keeps it running until the process is killed.
using System;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = 5080;
            var i = Array.IndexOf(args, "--port");
            if (i >= 0 && i + 1 < args.Length)
                port = int.Parse(args[i + 1]);

            var server = new TrackingServer(port);
            server.Start();
            Console.WriteLine($"Tracking server on {server.Url} (started {server.StartTime:u})");

            Thread.Sleep(Timeout.Infinite);
        }
    }
}
