// Stand-in for the NModbus4 slave library, written for this project.

using System;
using Modbus.Message;

namespace Modbus.Device
{
    public class ModbusSlaveRequestEventArgs : EventArgs
    {
        internal ModbusSlaveRequestEventArgs(IModbusMessage message)
        {
            Message = message;
        }

        public IModbusMessage Message { get; }
    }
}
