using System;
using System.Globalization;

namespace Nexus
{
    /// <summary>
    /// A Modbus exception response from the device.
    /// </summary>
    public class ModBusException : Exception
    {
        /// <param name="error">The exception code of the response.</param>
        /// <param name="request">What was asked, for the message.</param>
        public ModBusException(int error, string request)
            : base(string.Format(CultureInfo.InvariantCulture, "Modbus exception {0} ({1}) on {2}", error, Describe(error), request))
        {
            Error = error;
        }

        /// <summary>
        /// The Modbus exception code, for example 2 for an illegal data address.
        /// </summary>
        public int Error { get; }

        private static string Describe(int error)
        {
            switch (error)
            {
                case 1: return "illegal function";
                case 2: return "illegal data address";
                case 3: return "illegal data value";
                case 4: return "slave device failure";
                case 5: return "acknowledge";
                case 6: return "slave device busy";
                case 10: return "gateway path unavailable";
                case 11: return "gateway target device failed to respond";
                default: return "unknown code";
            }
        }
    }
}
