using System;
using System.Collections;
using System.Data;
using System.Globalization;

namespace Nexus
{
    /// <summary>
    /// Turns the tap configuration table into a lookup by tap number.
    /// </summary>
    public static class TapRatioAdapter
    {
        /// <summary>
        /// Returns a Hashtable of TapPair keyed by the int tap number, from the columns TapNumber,
        /// Current, Ratio and WyeDelta. An empty cell leaves its field at the default.
        /// </summary>
        public static Hashtable GetHashtable(DataTable table)
        {
            var result = new Hashtable();
            foreach (DataRow row in table.Rows)
            {
                var pair = new TapPair();
                if (!row.IsNull("Current"))
                    pair.NominalCurrent = Convert.ToSingle(row["Current"], CultureInfo.InvariantCulture);
                if (!row.IsNull("Ratio"))
                    pair.Ratio = Convert.ToSingle(row["Ratio"], CultureInfo.InvariantCulture);
                if (!row.IsNull("WyeDelta"))
                    pair.WyeDelta = Convert.ToBoolean(row["WyeDelta"], CultureInfo.InvariantCulture);
                result[Convert.ToInt32(row["TapNumber"], CultureInfo.InvariantCulture)] = pair;
            }
            return result;
        }
    }
}
