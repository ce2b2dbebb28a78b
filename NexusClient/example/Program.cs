using System;

namespace NexusClientExample
{
    /// <summary>
    /// Reads the current frame of a running Nexus and, given a heat number, sends that heat an update.
    /// Usage: NexusClientExample.exe [host] [port] [heatNumber [updateXml]]
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : "127.0.0.1";
            short port = args.Length > 1 ? short.Parse(args[1]) : (short)8085;

            var client = new NexusClient.Client();
            client.Config(host, port);
            string frame = client.Read();
            Console.WriteLine(frame == "Error" ? "Error: " + client.GetLastErrorMsg : frame);

            if (args.Length > 2)
            {
                var update = new NexusClient.UpdateProxy();
                update.Config(host, port);
                string data = args.Length > 3 ? args[3]
                    : "<?xml version=\"1.0\"?><HeatSummary><Frame><Grade Type=\"String\">S355</Grade></Frame></HeatSummary>";
                Console.WriteLine(update.SetValues(int.Parse(args[2]), data));
            }
        }
    }
}
