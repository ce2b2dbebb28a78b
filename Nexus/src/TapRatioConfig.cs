using System;
using System.Data;
using System.Runtime.Serialization;

namespace Nexus
{
    /// <summary>
    /// Tap ratio configuration: table "TapConfig", one row per furnace tap. ExecuteRaw unboxes
    /// TapNumber as a byte and Current/Ratio as floats, so the column types must stay as they are.
    /// </summary>
    [Serializable]
    public class TapRatioConfig : DataSet
    {
        public TapRatioConfig()
        {
            DataSetName = "TapRatioConfig";
            DataTable table = Tables.Add("TapConfig");
            DataColumn tapNumber = table.Columns.Add("TapNumber", typeof(byte));
            table.Columns.Add("Current", typeof(float));
            table.Columns.Add("Ratio", typeof(float));
            table.Columns.Add("WyeDelta", typeof(bool));
            table.PrimaryKey = new[] { tapNumber };
        }

        protected TapRatioConfig(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
