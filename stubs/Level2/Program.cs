// Stand-in for the local Level-2 web service RMDS_L2_WS.asmx, written for this project: starts
// Level2Service on 127.0.0.1.
// Usage: Level2.exe <port> <file>   (the URL is Nexus_RMDS_L2_WS_RMDS_L2_WS in Nexus.exe.config)

using System;
using System.Threading;

namespace Stubs
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Level2.exe <port> <file>");
                Environment.Exit(2);
            }
            new Level2Service(args[1]).Start(int.Parse(args[0]));
            Console.WriteLine("Level-2 service on http://127.0.0.1:" + args[0] + "/, recording in " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
