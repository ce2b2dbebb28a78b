/*
 * Checks that TapRatioAdapter.GetHashtable turns the mock tap-ratios table into a Hashtable keyed
 * by the integer value of NexusTapRatioModel positions. Exactly three positions, B_MAIN, A_MAIN
 * and A_ALT, must hold TapPair values, and every other checked position must be absent.
 */
namespace Nexus.Tests
{

  /// <summary>
  /// This is a test class for TapRatioAdapterTest and is intended
  /// to contain all TapRatioAdapterTest Unit Tests
  /// </summary>
  [NUnit.Framework.TestFixture]
  public class TestTapRatioAdapter
  {
    /// <summary>
    /// A test for TapRatioAdapter.GetHashtable
    /// </summary>
    [NUnit.Framework.Test]
    public void GetHashtable()
    {
      MockTapRatiosTable tapRatios = new MockTapRatiosTable();
			System.Collections.Hashtable ht = TapRatioAdapter.GetHashtable(tapRatios.Table);

      //check the Hashtable
      NUnit.Framework.Assert.IsNotNull(ht); // check it's not null
      NUnit.Framework.Assert.AreEqual(ht.Count, 3, string.Format(System.Globalization.CultureInfo.InvariantCulture, "Hashtable contains {0} items, instead of 3", ht.Count));

      // Check the keys
      NUnit.Framework.Assert.IsNull(ht[(int)NexusTapRatioModel.TAP_POSITION_C_MAIN]);
      NUnit.Framework.Assert.IsNotNull(ht[(int)NexusTapRatioModel.TAP_POSITION_B_MAIN]);
			// Covers every position from B_ALT up to but not including A_MAIN; this relies on
			// B_ALT having the smaller enum value, otherwise the loop runs zero times.
			for (int i = (int)NexusTapRatioModel.TAP_POSITION_B_ALT; i < (int)NexusTapRatioModel.TAP_POSITION_A_MAIN; i++)
      {
        NUnit.Framework.Assert.IsNull(ht[i]);
      }
			NUnit.Framework.Assert.IsNotNull(ht[(int)NexusTapRatioModel.TAP_POSITION_A_MAIN]);
			NUnit.Framework.Assert.IsNotNull(ht[(int)NexusTapRatioModel.TAP_POSITION_A_ALT]);
			NUnit.Framework.Assert.IsNull(ht[(int)NexusTapRatioModel.TAP_POSITION_A_600V]);

      // Check values
      TapPair element = (TapPair)ht[(int)NexusTapRatioModel.TAP_POSITION_B_MAIN];
      // In every expected entry the nominal current is 1000 times the ratio: 10000/10, 70000/70
      // and 80000/80.
      NUnit.Framework.Assert.AreEqual(element.NominalCurrent, 10000f);
      NUnit.Framework.Assert.AreEqual(element.Ratio, 10f);
      NUnit.Framework.Assert.AreEqual(element.WyeDelta, false);

      element = (TapPair)ht[(int)NexusTapRatioModel.TAP_POSITION_A_MAIN];
      NUnit.Framework.Assert.AreEqual(element.NominalCurrent, 70000f);
      NUnit.Framework.Assert.AreEqual(element.Ratio, 70f);
      NUnit.Framework.Assert.AreEqual(element.WyeDelta, false);

      element = (TapPair)ht[(int)NexusTapRatioModel.TAP_POSITION_A_ALT];
      NUnit.Framework.Assert.AreEqual(element.NominalCurrent, 80000f);
      NUnit.Framework.Assert.AreEqual(element.Ratio, 80f);
      // A_ALT is the only entry expected to be wye-delta.
      NUnit.Framework.Assert.AreEqual(element.WyeDelta, true);
    }
  }
}
