/*
 * Checks that ExecuteEventNCC reports NCCOn once one phase pressure is low while AvgPriI is high,
 * and NCCOff when that pressure recovers. It also checks that a count and a duration are written
 * only for the affected phase. The same frame and detector are reused for phases 1 to 3, with
 * Reset at the start of each pass. The test moves Frame.UtcDateTime forward by one second between
 * calls instead of waiting.
 */
using System;
using System.Collections;
using System.Globalization;
using NUnit.Framework;

namespace Nexus.Tests
{
    [TestFixture]
    public class TestExecuteEventNCC
    {
        [Test]
        public void NCC_On_Off_Sequence()
        {
            Frame f = new Frame();
            ExecuteEventNCC en = new ExecuteEventNCC(null, 1000, false);
            ArrayList al = new ArrayList();
            al.Add(new TagMetaData("Press1", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("Press2", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("Press3", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("AvgPriI", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("NCCTimeA", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("NCCTimeB", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("NCCTimeC", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("NCCCntA", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("NCCCntB", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("NCCCntC", "x", "System.Single", null, 1.0f));
            f.Add(al);

            // The frame still holds the previous pass's 1001 pressure and its counter tags. The
            // lines below overwrite the pressure, and the checks at the end expect the earlier
            // phase's counters to read 0 again.
            for (int n = 1; n <= 3; n++)
            {
                en.Reset();
                f.UtcDateTime = DateTime.UtcNow;

                // Set up normal operating position
                f["AvgPriI"] = 50f;
                f["Press1"] = 2000f;
                f["Press2"] = 2000f;
                f["Press3"] = 2000f;
                // All pressures at 2000 with AvgPriI at 50 is the quiet starting state.
                Assert.IsNull(en.ProcessEvent(f), String.Format(CultureInfo.InvariantCulture, "Phase {0} : Returned event when Pressures OK and Furnace Off", n));

                // Bring the bad pressure in line
                string tag = "Press" + n.ToString(CultureInfo.InvariantCulture);
                f.UtcDateTime = DateTime.UtcNow;
                f[tag] = 20f;

                // A low pressure alone gives no event while AvgPriI is still 50.
                Assert.IsNull(en.ProcessEvent(f), String.Format(CultureInfo.InvariantCulture, "Phase {0} : Pressures low and Furnace Off", n));

                // Now power the furnace
                f.UtcDateTime = f.UtcDateTime.AddSeconds(1);
                f["AvgPriI"] = 1000f;
                // AvgPriI is raised one second after the low-pressure frame. This frame and the
                // next two return null, and the frame three seconds after the rise returns NCCOn.
                Assert.IsNull(en.ProcessEvent(f), String.Format(CultureInfo.InvariantCulture, "Phase {0} : NCC should not be ON yet", n));
                f.UtcDateTime = f.UtcDateTime.AddSeconds(1);
                Assert.IsNull(en.ProcessEvent(f), String.Format(CultureInfo.InvariantCulture, "Phase {0} : NCC should not be ON yet", n));
                f.UtcDateTime = f.UtcDateTime.AddSeconds(1);
                Assert.IsNull(en.ProcessEvent(f), String.Format(CultureInfo.InvariantCulture, "Phase {0} : NCC should not be ON yet", n));
                f.UtcDateTime = f.UtcDateTime.AddSeconds(1);
                Assert.AreEqual("NCCOn", en.ProcessEvent(f), String.Format(CultureInfo.InvariantCulture, "Phase {0} : NCC should be ON", n));

                f.UtcDateTime = f.UtcDateTime.AddSeconds(1);
                // Raising the pressure to 1001 ends the condition on the very next frame.
                f[tag] = 1001f;
                Assert.AreEqual("NCCOff", en.ProcessEvent(f), String.Format(CultureInfo.InvariantCulture, "Phase {0} : NCC should be OFF", n));

                for (int m = 1; m <= 3; m++)
                {
                    char phase = "ABC"[m - 1];
                    float cnt = (float)f["NCCCnt" + phase];
                    // NCCTime is scaled by 60 before the comparison. The expected 4 matches the
                    // four one-second steps from the AvgPriI rise to the NCCOff frame.
                    float time = (float)f["NCCTime" + phase] * 60f;
                    if (m == n)
                    {
                        // These are exact comparisons: the int literal converts implicitly to
                        // float, so Equals(float) is the overload called.
                        Assert.IsTrue(cnt.Equals(1), String.Format(CultureInfo.InvariantCulture, "Phase {0} : NCC Counter {1} is not correct", n, m));
                        Assert.IsTrue(time.Equals(4), String.Format(CultureInfo.InvariantCulture, "Phase {0} : NCC Time {1} is not correct", n, m));
                    }
                    else
                    {
                        Assert.IsTrue(cnt.Equals(0), String.Format(CultureInfo.InvariantCulture, "Phase {0} : NCC Counter {1} is not correct", n, m));
                        Assert.IsTrue(time.Equals(0), String.Format(CultureInfo.InvariantCulture, "Phase {0} : NCC Time {1} is not correct", n, m));
                    }
                }
            }
        }
    }
}
