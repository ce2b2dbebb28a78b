// Stand-in for the NModbus4 slave library, written for this project.
// Executes request PDUs against the DataStore: read holding/input registers (3, 4, both from the
// holding registers), write single register (6) and write multiple registers (16); any other
// function code, including one a ModbusSlaveRequestReceived handler set, gets exception 01.

using System;
using Modbus.Data;
using Modbus.Message;

namespace Modbus.Device
{
    public abstract class ModbusSlave : IDisposable
    {
        public DataStore DataStore { get; set; }

        /// <summary>
        /// Raised for each request before it is executed; handlers may change the function code.
        /// </summary>
        public event EventHandler<ModbusSlaveRequestEventArgs> ModbusSlaveRequestReceived;

        /// <summary>
        /// Starts serving requests; may return at once.
        /// </summary>
        public abstract void Listen();

        public abstract void Dispose();

        /// <summary>
        /// Returns the response PDU for a request PDU.
        /// </summary>
        internal byte[] ApplyRequest(byte[] pdu)
        {
            Request request = new Request { FunctionCode = pdu[0] };
            ModbusSlaveRequestReceived?.Invoke(this, new ModbusSlaveRequestEventArgs(request));

            int address = pdu.Length >= 3 ? (pdu[1] << 8) | pdu[2] : 0;
            int count = pdu.Length >= 5 ? (pdu[3] << 8) | pdu[4] : 0;
            lock (DataStore.SyncRoot)
            {
                var registers = DataStore.HoldingRegisters;
                switch (request.FunctionCode)
                {
                    case 3:
                    case 4:
                        if (pdu.Length != 5 || count < 1 || count > 125)
                            return Error(pdu, 3);
                        if (address + count >= registers.Count)
                            return Error(pdu, 2);
                        byte[] reply = new byte[2 + 2 * count];
                        reply[0] = pdu[0];
                        reply[1] = (byte)(2 * count);
                        for (int i = 0; i < count; i++)
                        {
                            ushort value = registers[address + 1 + i];
                            reply[2 + 2 * i] = (byte)(value >> 8);
                            reply[3 + 2 * i] = (byte)value;
                        }
                        return reply;
                    case 6:
                        if (pdu.Length != 5)
                            return Error(pdu, 3);
                        if (address + 1 >= registers.Count)
                            return Error(pdu, 2);
                        registers[address + 1] = (ushort)count;
                        return pdu;
                    case 16:
                        if (count < 1 || count > 123 || pdu.Length < 6 || pdu[5] != 2 * count || pdu.Length != 6 + 2 * count)
                            return Error(pdu, 3);
                        if (address + count >= registers.Count)
                            return Error(pdu, 2);
                        for (int i = 0; i < count; i++)
                        {
                            registers[address + 1 + i] = (ushort)((pdu[6 + 2 * i] << 8) | pdu[7 + 2 * i]);
                        }
                        return new[] { pdu[0], pdu[1], pdu[2], pdu[3], pdu[4] };
                    default:
                        return Error(pdu, 1);
                }
            }
        }

        private static byte[] Error(byte[] pdu, byte code)
        {
            return new[] { (byte)(pdu[0] | 0x80), code };
        }

        private sealed class Request : IModbusMessage
        {
            public byte FunctionCode { get; set; }
        }
    }
}
