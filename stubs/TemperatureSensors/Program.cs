// Stand-in for the temperature sensors of the furnace, written for this project: publishes the
// readings of a file with SensorPublisher, once, or again every <seconds> (the file is read each time).
// Usage: TemperatureSensors.exe <file> [port, 5672] [seconds]

using System;
using System.Threading;

namespace Stubs
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 3)
            {
                Console.Error.WriteLine("usage: TemperatureSensors.exe <file> [port] [seconds]");
                Environment.Exit(2);
            }
            int port = args.Length > 1 ? int.Parse(args[1]) : 5672;
            while (true)
            {
                int count = SensorPublisher.Publish(args[0], port);
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " published " + count + " readings");
                if (args.Length < 3)
                {
                    return;
                }
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(args[2])));
            }
        }
    }
}
