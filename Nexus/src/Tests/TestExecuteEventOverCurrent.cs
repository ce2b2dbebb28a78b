/*
 * Checks that ExecuteEventOverCurrent reports OCOn after a phase's secondary current has stayed at
 * 1.101 times its tap's nominal value for a few seconds. It reports OCOff when the current returns
 * to nominal and counts and times only that phase. Tap data comes from a Hashtable keyed by tap
 * number, and FurnaceTap selects entry 1 throughout. One detector and one frame serve phases A to
 * C, with Reset at the start of each pass and UtcDateTime moved forward by hand between calls.
 */
using System;
using System.Collections;
using System.Globalization;
using NUnit.Framework;

namespace Nexus.Tests
{
    [TestFixture]
    public class TestExecuteEventOverCurrent
    {
        [Test]
        public void CaveIn_On_Off_Sequence()
        {
            Frame f = new Frame();
            Hashtable pt = new Hashtable();
            // TapPair is a struct, assigned field by field without a constructor. Hashtable.Add
            // stores a boxed copy of each, and the later reads of p1.NominalCurrent use the local,
            // which holds the same value.
            TapPair p1;
            p1.NominalCurrent = 10000;
            // Tap 2 has twice the nominal current and ratio of tap 1, but FurnaceTap never selects
            // it in this test.
            TapPair p2;
            p2.NominalCurrent = 20000;
            p1.Ratio = 1.0f;
            p2.Ratio = 2.0f;
            p1.WyeDelta = false;
            p2.WyeDelta = false;
            pt.Add(1, p1);
            pt.Add(2, p2);
            ExecuteEventOverCurrent eoc = new ExecuteEventOverCurrent(null, 10.0f, 3, pt, false, 0f, 0f, false);
            ArrayList al = new ArrayList();
            al.Add(new TagMetaData("SecIA", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("SecIB", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("SecIC", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("FurnaceTap", "x", "System.Byte", null, 1.0f));
            al.Add(new TagMetaData("OverCurrTimeA", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("OverCurrTimeB", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("OverCurrTimeC", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("OverCurrCntA", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("OverCurrCntB", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("OverCurrCntC", "x", "System.Single", null, 1.0f));
            // Also read or written by the AC path now; left null, they do not affect the per-phase check.
            foreach (string name in new[] { "AvgSecI", "kVARtot", "TimeToClearCaveInA", "TimeToClearCaveInB", "TimeToClearCaveInC" })
                al.Add(new TagMetaData(name, "x", "System.Single", null, 1.0f));
            f.Add(al);

            // Phases handled in earlier passes keep their last value of exactly 10000 in the
            // frame, and the test expects that not to count as over current.
            for (int n = 1; n <= 3; n++)
            {
                char phase = "ABC"[n - 1];
                eoc.Reset();
                f.UtcDateTime = DateTime.UtcNow;
                // Tap 1 gives a nominal current of 10000, so 5000 is half of it and gives no
                // event.
                f["FurnaceTap"] = 1;
                f["SecI" + phase] = 5000f;
                Assert.IsNull(eoc.ProcessEvent(f), String.Format(CultureInfo.InvariantCulture, "Phase {0} : OC event shouldn't fire yet", n));
                f.UtcDateTime = f.UtcDateTime.AddSeconds(1);
                // 10000 * 1.101 gives 11010. This first high frame, one second in, returns null,
                // as does the frame two seconds after it.
                f["SecI" + phase] = p1.NominalCurrent * 1.101f;
                Assert.IsNull(eoc.ProcessEvent(f), String.Format(CultureInfo.InvariantCulture, "Phase {0} : OC event shouldn't fire yet", n));
                f.UtcDateTime = f.UtcDateTime.AddSeconds(2);
                Assert.IsNull(eoc.ProcessEvent(f), String.Format(CultureInfo.InvariantCulture, "Phase {0} : OC event shouldn't fire yet", n));
                f.UtcDateTime = f.UtcDateTime.AddSeconds(1);
                // OCOn arrives on the frame three seconds after the first 11010 reading.
                Assert.AreEqual("OCOn", eoc.ProcessEvent(f), String.Format(CultureInfo.InvariantCulture, "Phase {0} : Overcurrent should be ON", n));

                f.UtcDateTime = f.UtcDateTime.AddSeconds(1);
                // Dropping back to exactly 10000 ends the event, so the nominal value itself is
                // not treated as over current.
                f["SecI" + phase] = p1.NominalCurrent;
                Assert.AreEqual("OCOff", eoc.ProcessEvent(f), String.Format(CultureInfo.InvariantCulture, "Phase {0} : Overcurrent should be OFF", n));

                for (int m = 1; m <= 3; m++)
                {
                    phase = "ABC"[m - 1];
                    float cnt = (float)f["OverCurrCnt" + phase];
                    // OverCurrTime is scaled by 60 before the comparison. The expected 4 matches
                    // the four seconds from the first 11010 frame to the OCOff frame.
                    float time = (float)f["OverCurrTime" + phase] * 60f;
                    if (m == n)
                    {
                        // Only phase n has a count of 1 and a time of 4. The phase handled in the
                        // previous pass must read 0 again in this pass.
                        Assert.AreEqual(1f, cnt, String.Format(CultureInfo.InvariantCulture, "Phase {0} : Overcurrent Counter {1} is not correct", n, m));
                        Assert.AreEqual(4f, time, String.Format(CultureInfo.InvariantCulture, "Phase {0} : Overcurrent Time {1} is not correct", n, m));
                    }
                    else
                    {
                        Assert.AreEqual(0f, cnt, String.Format(CultureInfo.InvariantCulture, "Phase {0} : Overcurrent Counter {1} is not correct", n, m));
                        Assert.AreEqual(0f, time, String.Format(CultureInfo.InvariantCulture, "Phase {0} : Overcurrent Time {1} is not correct", n, m));
                    }
                }
            }
        }

    }
}
