// Stand-in for the power meter (and the extra energy meters) Nexus reads over Modbus TCP, written
// for this project.
// The registers of a meter: each Block of the map starts at the holding register (protocol address)
// its Number names and holds its Variables one after another, each encoded as Nexus's
// ModbusReadAdapter decodes its TypeIn and DataTransformation. The values file holds
// "Name = value" lines ('#' starts a comment); it is read again when its last-write time changes,
// and a variable it does not name reads 0.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Modbus.Data;
using Modbus.Device;

namespace PowerMeter
{
    public sealed class Meter : IDisposable
    {
        private readonly List<Variable> _variables = new List<Variable>();
        private readonly string _valuesFile;
        private readonly DataStore _store = DataStoreFactory.CreateDefaultDataStore();
        private DateTime _stamp;
        private TcpListener _listener;
        private ModbusTcpSlave _slave;

        /// <summary>
        /// Reads the map and the values; throws when either cannot be read.
        /// </summary>
        public Meter(string mapFile, string valuesFile)
        {
            XmlDocument map = new XmlDocument();
            map.Load(mapFile);
            foreach (XmlElement block in map.SelectNodes("/DriverModel/Block"))
            {
                int address = 2 * int.Parse(block.GetAttribute("Number"), CultureInfo.InvariantCulture);
                foreach (XmlElement element in block.SelectNodes("Variable"))
                {
                    Variable variable = new Variable(element, address);
                    _variables.Add(variable);
                    address += variable.Size;
                }
            }
            _valuesFile = valuesFile;
            Load();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// Serves the registers on 127.0.0.1 at the port (0: a free one, see Port).
        /// </summary>
        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            _slave = ModbusTcpSlave.CreateTcp(1, _listener);
            _slave.DataStore = _store;
            _slave.ModbusSlaveRequestReceived += (sender, e) => Reload();
            _slave.Listen();
        }

        public void Dispose()
        {
            _slave?.Dispose();
        }

        private void Reload()
        {
            try
            {
                Load();
            }
            catch (Exception e) when (e is IOException || e is FormatException || e is OverflowException)
            {
                // Kept as they were, e.g. while the file is being written; tried again at the next request.
                Console.Error.WriteLine("{0}: {1}", _valuesFile, e.Message);
            }
        }

        private void Load()
        {
            lock (_store.SyncRoot)
            {
                DateTime stamp = File.GetLastWriteTimeUtc(_valuesFile);
                if (stamp == _stamp)
                {
                    return;
                }

                Dictionary<string, string> values = new Dictionary<string, string>();
                string[] lines = File.ReadAllLines(_valuesFile);
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i].Trim();
                    if (line.Length == 0 || line[0] == '#')
                    {
                        continue;
                    }
                    int equals = line.IndexOf('=');
                    if (equals < 1)
                    {
                        throw new FormatException(string.Format(CultureInfo.InvariantCulture, "line {0}: expected Name = value", i + 1));
                    }
                    values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }

                List<byte[]> encoded = new List<byte[]>();
                foreach (Variable variable in _variables)
                {
                    values.TryGetValue(variable.Name, out string text);
                    encoded.Add(variable.Encode(text));
                    values.Remove(variable.Name);
                }
                foreach (string name in values.Keys)
                {
                    Console.Error.WriteLine("{0}: {1} is not a variable of the map", _valuesFile, name);
                }

                // Protocol address A is element A + 1 of the store.
                for (int v = 0; v < _variables.Count; v++)
                {
                    byte[] bytes = encoded[v];
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        int b = _variables[v].Address + i;
                        int element = b / 2 + 1;
                        ushort register = _store.HoldingRegisters[element];
                        _store.HoldingRegisters[element] = b % 2 == 0
                            ? (ushort)((bytes[i] << 8) | (register & 0x00FF))
                            : (ushort)((register & 0xFF00) | bytes[i]);
                    }
                }
                _stamp = stamp;
            }
        }

        /// <summary>
        /// One variable of the map at its byte address (twice the register address).
        /// </summary>
        private sealed class Variable
        {
            public readonly string Name;
            public readonly int Address;
            public readonly int Size;
            private readonly string _type;
            private readonly string _transform;

            public Variable(XmlElement element, int address)
            {
                Name = element.GetAttribute("Name");
                Address = address;
                _type = element.GetAttribute("TypeIn");
                _transform = element.GetAttribute("DataTransformation");
                int count = element.HasAttribute("ReadCount") ? int.Parse(element.GetAttribute("ReadCount"), CultureInfo.InvariantCulture) : 1;
                switch (_type)
                {
                    case "System.Int16":
                    case "System.UInt16":
                        Size = 2 * count;
                        break;
                    case "System.Int32":
                    case "System.UInt32":
                    case "System.Single":
                        Size = 4 * count;
                        break;
                    case "System.UInt64":
                        Size = 8 * count;
                        break;
                    default:
                        throw new NotSupportedException(Name + ": a meter register cannot hold " + _type);
                }
            }

            /// <summary>
            /// The bytes in register order (high byte first): text for DecodeEI_P/V, 16.16 fixed
            /// point for integers with F7, low word first with F3, a float byte-reversed unless F7
            /// or F3 (F1 as for any meter but the Acuvim II), any other number big-endian.
            /// </summary>
            public byte[] Encode(string text)
            {
                byte[] bytes = new byte[Size];
                if (text == null || _transform == "Dummy")
                {
                    return bytes;
                }
                if (_transform == "DecodeEI_P" || _transform == "DecodeEI_V")
                {
                    byte[] ascii = Encoding.ASCII.GetBytes(text);
                    Array.Copy(ascii, bytes, Math.Min(ascii.Length, Size));
                    return bytes;
                }

                decimal value = decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                decimal fixedPoint = _transform == "F7" ? value * 65536 : value;
                byte[] little;
                switch (_type)
                {
                    case "System.Int16": little = BitConverter.GetBytes(Convert.ToInt16(value)); break;
                    case "System.UInt16": little = BitConverter.GetBytes(Convert.ToUInt16(value)); break;
                    case "System.Int32": little = BitConverter.GetBytes(Convert.ToInt32(fixedPoint)); break;
                    case "System.UInt32": little = BitConverter.GetBytes(Convert.ToUInt32(fixedPoint)); break;
                    case "System.UInt64": little = BitConverter.GetBytes(Convert.ToUInt64(value)); break;
                    default: little = BitConverter.GetBytes((float)value); break;
                }
                if (_transform == "F3")
                {
                    little = new[] { little[1], little[0], little[3], little[2] };
                }
                else if (_type != "System.Single" || _transform == "F7")
                {
                    Array.Reverse(little);
                }
                Array.Copy(little, bytes, little.Length);
                return bytes;
            }
        }
    }
}
