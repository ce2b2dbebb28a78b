/*
 * A typed DataSet that holds one table pairing a short sensor id with a frame variable name. The
 * public constructor builds that schema, and the serialization constructor restores a serialized
 * set.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace Nexus
{
    /// <summary>
    /// Maps temperature sensor numbers to frame variable names: table
    /// "AM_TemperatureSensor_Variables".
    /// </summary>
    [Serializable]
    public class AM_TemperatureSensor_VariablesDS : DataSet
    {
        public AM_TemperatureSensor_VariablesDS()
        {
            DataSetName = "AM_TemperatureSensor_VariablesDS";
            DataTable table = Tables.Add("AM_TemperatureSensor_Variables");
            table.Columns.Add("SensorId", typeof(short));
            table.Columns.Add("VariableName", typeof(string));
        }

        /// <summary>
        /// Runs when a serialized copy is read back. The base DataSet constructor restores the
        /// tables, columns and rows from info.
        /// </summary>
        protected AM_TemperatureSensor_VariablesDS(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
