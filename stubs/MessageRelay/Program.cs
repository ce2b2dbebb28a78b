// Stand-in for the relay web service MessageRelay/Message.asmx, written for this project.
// Usage: mono MessageRelayService.exe PORT FOLDER — serves http://127.0.0.1:PORT/ until killed.

using System;
using System.Threading;

namespace MessageRelayService
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            RelayService service = new RelayService(int.Parse(args[0]), args[1]);
            service.Start();
            Console.WriteLine("MessageRelay stand-in at " + service.Url + ", storing into " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
