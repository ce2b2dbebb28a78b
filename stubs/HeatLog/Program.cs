// Stand-in for the heat-log web service HeatMsgs/Log.asmx, written for this project: starts
// HeatLogService on 127.0.0.1.
// Usage: HeatLog.exe <port> <folder>   (WebServicesServerName = http://127.0.0.1:<port>/HeatMsgs/Log.asmx)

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
                Console.Error.WriteLine("usage: HeatLog.exe <port> <folder>");
                Environment.Exit(2);
            }
            new HeatLogService(args[1]).Start(int.Parse(args[0]));
            Console.WriteLine("Heat log service on http://127.0.0.1:" + args[0] + "/, storing in " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
