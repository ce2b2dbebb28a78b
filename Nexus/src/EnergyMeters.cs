/*
 * A typed DataSet with one table of meters. Each row holds an integer id, the IP address and port
 * of the meter, and two flags naming its model.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace Nexus
{
    /// <summary>
    /// Addresses of the energy meters: table "EnergyMeters_Addresses".
    /// </summary>
    [Serializable]
    public class EnergyMeters : DataSet
    {
        public EnergyMeters()
        {
            DataSetName = "EnergyMeters";
            DataTable table = Tables.Add("EnergyMeters_Addresses");
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("IPAddress", typeof(string));
            table.Columns.Add("Port", typeof(int));
            table.Columns.Add("IsShark200", typeof(bool));
            table.Columns.Add("IsShark100S", typeof(bool));
        }

        /// <summary>
        /// Used when a serialized copy is read back. The base constructor restores the table and
        /// its rows from info.
        /// </summary>
        protected EnergyMeters(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
