// Stand-in for the NModbus4 slave library, written for this project.
// The register store a slave answers from.

namespace Modbus.Data
{
    public class DataStore
    {
        internal DataStore(int registers)
        {
            HoldingRegisters = new ModbusDataCollection<ushort>(registers);
        }

        /// <summary>
        /// Lock this while reading or writing the registers; the slave does for each request.
        /// </summary>
        public object SyncRoot { get; } = new object();

        /// <summary>
        /// Protocol address A is element A + 1; element 0 is unused.
        /// </summary>
        public ModbusDataCollection<ushort> HoldingRegisters { get; }
    }
}
