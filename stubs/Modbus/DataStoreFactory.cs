// Stand-in for the NModbus4 slave library, written for this project.

namespace Modbus.Data
{
    public static class DataStoreFactory
    {
        /// <summary>
        /// A store covering the whole address range, all registers 0: 65536 registers plus the
        /// unused element 0.
        /// </summary>
        public static DataStore CreateDefaultDataStore()
        {
            return new DataStore(65536 + 1);
        }
    }
}
