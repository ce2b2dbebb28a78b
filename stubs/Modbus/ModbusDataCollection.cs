// Stand-in for the NModbus4 slave library, written for this project.

using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Modbus.Data
{
    public class ModbusDataCollection<TData> : Collection<TData>
    {
        internal ModbusDataCollection(int count)
            : base(new List<TData>(new TData[count]))
        {
        }
    }
}
