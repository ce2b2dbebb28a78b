/*
 * Pins down FormatSingle.Transform through exact equality checks. The expected values show
 * positive inputs cut, not rounded, to four decimals below 1, three below 10, two below 100, one
 * below 1000 and none from 1000 up, while negative inputs come back unchanged.
 */
using NUnit.Framework;
using System.Diagnostics.CodeAnalysis;

namespace Nexus.Tests
{
  [TestFixture()]
  public class TestFormatSingle
  {
    [Test()]
    public void Test_lt0()
    {
      // Both negative values are expected back as given, including -0.00000001, which a positive
      // input of that size would lose to the cut.
      Assert.AreEqual(-123.456789, FormatSingle.Transform(-123.456789)); // < 1
      Assert.AreEqual(-0.00000001, FormatSingle.Transform(-0.00000001)); // < 1
    }

    [Test()]
    public void Test_0to1()
    {
      Assert.AreEqual(0, FormatSingle.Transform(0)); // < 1
      // 0.00001 has nothing in its first four decimals, so it becomes 0.
      Assert.AreEqual(0, FormatSingle.Transform(0.00001)); // < 1
      Assert.AreEqual(0.0001, FormatSingle.Transform(0.00012)); // < 1
      Assert.AreEqual(0.0012, FormatSingle.Transform(0.00123)); // < 1
      Assert.AreEqual(0.0123, FormatSingle.Transform(0.01234)); // < 1
      Assert.AreEqual(0.1234, FormatSingle.Transform(0.12344)); // < 1
      // 0.12345 gives 0.1234, not 0.1235: the digits past the fourth decimal are dropped.
      Assert.AreEqual(0.1234, FormatSingle.Transform(0.12345)); // < 1
    }

    [Test()]
    public void Test_1to10()
    {
      Assert.AreEqual(1.0, FormatSingle.Transform(1)); // < 10
      Assert.AreEqual(1.0, FormatSingle.Transform(1.0001)); // < 10
      Assert.AreEqual(9.0, FormatSingle.Transform(9.0)); // <10
      Assert.AreEqual(9.123, FormatSingle.Transform(9.12345)); // <10
      Assert.AreEqual(9.123, FormatSingle.Transform(9.1237)); // <10
      Assert.AreEqual(9.999, FormatSingle.Transform(9.999499)); // <10
      // 9.9995 would round to 10.000 but is expected as 9.999, staying below the next range.
      Assert.AreEqual(9.999, FormatSingle.Transform(9.9995)); // <10
    }

    [Test()]
    public void Test_10to100()
    {
      Assert.AreEqual(10.0, FormatSingle.Transform(10)); // < 100
      Assert.AreEqual(10.0, FormatSingle.Transform(10.001)); // < 100
      Assert.AreEqual(10.01, FormatSingle.Transform(10.01)); // < 100
      Assert.AreEqual(99.0, FormatSingle.Transform(99.0)); // < 100
      Assert.AreEqual(99.12, FormatSingle.Transform(99.12345)); // < 100
      Assert.AreEqual(99.12, FormatSingle.Transform(99.123)); // < 100
      // 99.9499 keeps two decimals as 99.94, showing the cut again.
      Assert.AreEqual(99.94, FormatSingle.Transform(99.9499)); // < 100
      Assert.AreEqual(99.95, FormatSingle.Transform(99.95)); // < 100
    }

    [Test()]
    public void Test_100to1000()
    {
      Assert.AreEqual(100.0, FormatSingle.Transform(100)); // < 1000
      Assert.AreEqual(100.1, FormatSingle.Transform(100.12)); // < 1000
      Assert.AreEqual(100.1, FormatSingle.Transform(100.1)); // < 1000
      Assert.AreEqual(999.0, FormatSingle.Transform(999.0)); // < 1000
      Assert.AreEqual(999.1, FormatSingle.Transform(999.12345)); // < 1000
      Assert.AreEqual(999.1, FormatSingle.Transform(999.123)); // < 1000
      // 999.499 and 999.5 both stay below 1000 and keep one decimal: 999.4 and 999.5.
      Assert.AreEqual(999.4, FormatSingle.Transform(999.499)); // < 1000
      Assert.AreEqual(999.5, FormatSingle.Transform(999.5)); // < 1000
    }

    [Test()]
    public void Test_GT1000()
    {
      Assert.AreEqual(1000.0, FormatSingle.Transform(1000)); // < 10000
      Assert.AreEqual(1000.0, FormatSingle.Transform(1000.12)); // < 10000
      Assert.AreEqual(1000.0, FormatSingle.Transform(1000.1)); // < 10000
      Assert.AreEqual(9999.0, FormatSingle.Transform(9999.0)); // < 10000
      Assert.AreEqual(9999.0, FormatSingle.Transform(9999.12345)); // < 10000
      Assert.AreEqual(99999.0, FormatSingle.Transform(99999.123)); // < 100000
      Assert.AreEqual(999999.0, FormatSingle.Transform(999999.499)); // < 1000000
      // From 1000 up even a .5 fraction is dropped: 9999999.5 gives 9999999.0.
      Assert.AreEqual(9999999.0, FormatSingle.Transform(9999999.5)); // >= 1000000
    }
  }
}
