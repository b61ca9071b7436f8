// Starts the version service stand-in on 127.0.0.1 at the port given, until it is stopped.
using System;
using System.Threading;

namespace VersionService
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var server = new VersionServer(int.Parse(args[0]));
            server.Start();
            Console.WriteLine("Version service stand-in at " + server.ApiUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
