using System.Data;

namespace Nexus.Tests
{
    /// <summary>
    /// Tap configuration table with the columns of TapRatioConfig's "TapConfig" table and three
    /// taps: B main (10000 A, ratio 10), A main (70000 A, ratio 70) and A alt (80000 A, ratio 80,
    /// wye-delta).
    /// </summary>
    public class MockTapRatiosTable
    {
        public MockTapRatiosTable()
        {
            Table = new DataTable("TapConfig");
            Table.Columns.Add("TapNumber", typeof(int));
            Table.Columns.Add("Current", typeof(float));
            Table.Columns.Add("Ratio", typeof(float));
            Table.Columns.Add("WyeDelta", typeof(bool));
            Table.Rows.Add((int)NexusTapRatioModel.TAP_POSITION_B_MAIN, 10000f, 10f, false);
            Table.Rows.Add((int)NexusTapRatioModel.TAP_POSITION_A_MAIN, 70000f, 70f, false);
            Table.Rows.Add((int)NexusTapRatioModel.TAP_POSITION_A_ALT, 80000f, 80f, true);
        }

        public DataTable Table { get; }
    }
}
