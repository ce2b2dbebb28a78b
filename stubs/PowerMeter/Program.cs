// Stand-in for the power meter (and the extra energy meters) Nexus reads over Modbus TCP, written
// for this project.
//   PowerMeter <port> <map.xml> <values file>
// serves, on 127.0.0.1:<port>, the holding registers of the blocks of a meter map (the DriverModel
// XML of Nexus, e.g. Nexus1252Map.xml) filled with the values the values file gives by name.
// It runs until it is killed.

using System;
using System.Globalization;
using System.Threading;

namespace PowerMeter
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: PowerMeter <port> <map.xml> <values file>");
                return 2;
            }
            Meter meter = new Meter(args[1], args[2]);
            meter.Start(int.Parse(args[0], CultureInfo.InvariantCulture));
            Console.WriteLine("Meter stand-in on 127.0.0.1:{0}: map {1}, values {2}", meter.Port, args[1], args[2]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
