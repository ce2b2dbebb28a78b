using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using NUnit.Framework;

namespace Nexus.Tests
{
    /// <summary>
    /// Burner and lance events detect flow switching on and off. The tests show this takes a run of
    /// readings, not a single frame.
    /// </summary>
    [TestFixture]
    public class TestExecuteEventBurnerAndLance
    {
        private Frame f;

        private Frame CreateFrame()
        {
            Frame frame = new Frame();
            ArrayList al = new ArrayList();
            al.Add(new TagMetaData("BurnerGas", "x", "System.Single", null, 1.0f));
            al.Add(new TagMetaData("LanceO2", "x", "System.Single", null, 1.0f));
            frame.Add(al);
            return frame;
        }

        [Test]
        public void BurnerOnOff()
        {
            f = CreateFrame();
            // 100 is the flow threshold passed to the event. Each warm-up step below raises the
            // reading by 101, so every step is above it.
            ExecuteEventBurner peb = new ExecuteEventBurner(null, 100, false);
            float flow = 0;
            f["BurnerGas"] = flow;

            // Warmup time
            for (int n = 0; n < 15; n++)
            {
                f["BurnerGas"] = flow;
                Assert.IsNull(peb.ProcessEvent(f), String.Format(CultureInfo.InvariantCulture, "Warm up period: No event should fire (Iteration {0})", n));
                // For 15 frames the flow keeps rising by more than the threshold, yet nothing
                // fires. BrnOn is expected only on the 16th frame.
                flow += 101;
            }

            // Now kick the event
            f["BurnerGas"] = flow;
            Assert.AreEqual("BrnOn", peb.ProcessEvent(f), "Burner should be ON");

            // Cool down time
            for (int n = 0; n < 15; n++)
            {
                // The reading stops changing here. The test expects BrnOff only after 15 quiet
                // frames plus one more.
                Assert.IsNull(peb.ProcessEvent(f), String.Format(CultureInfo.InvariantCulture, "Cool down period: No event should fire (Iteration {0})", n));
            }

            // Now kick the event
            Assert.AreEqual("BrnOff", peb.ProcessEvent(f), "Burner should be OFF");
        }

        [Test]
        public void LanceOnOff()
        {
            f = CreateFrame();
            // This test mirrors the burner test on the LanceO2 tag, with the same 100 threshold
            // and step counts.
            ExecuteEventLance ele = new ExecuteEventLance(null, 100, false);
            float flow = 0;
            f["LanceO2"] = flow;

            // Warmup time
            for (int n = 0; n < 15; n++)
            {
                f["LanceO2"] = flow;
                Assert.IsNull(ele.ProcessEvent(f), String.Format(CultureInfo.InvariantCulture, "Warm up period: No event should fire (Iteration {0})", n));
                flow += 101;
            }

            // Now kick the event
            f["LanceO2"] = flow;
            Assert.AreEqual("LO2On", ele.ProcessEvent(f), "Lance should be ON");

            // Cool down time
            for (int n = 0; n < 15; n++)
            {
                Assert.IsNull(ele.ProcessEvent(f), String.Format(CultureInfo.InvariantCulture, "Cool down period: No event should fire (Iteration {0})", n));
            }

            // Now kick the event
            Assert.AreEqual("LO2Off", ele.ProcessEvent(f), "Lance should be OFF");
        }

        /// <summary>
        /// Both readings are totals: one that already counts when the events start is no flow, and
        /// one-frame dips between frames of flow do not add up to an end of flow.
        /// </summary>
        [Test]
        public void OnlyTheFlowOfTheTotalsSwitchesTheEvents()
        {
            f = CreateFrame();
            ExecuteEventBurner peb = new ExecuteEventBurner(null, 100, false);
            ExecuteEventLance ele = new ExecuteEventLance(null, 100, false);
            var events = new List<string>();
            float total = 50000;
            // 20 frames of 200 per frame, then every other frame gives nothing; the flow is on from
            // the 8th frame of 200.
            for (int n = 0; n < 100; n++)
            {
                f["BurnerGas"] = total;
                f["LanceO2"] = total;
                foreach (string e in new[] { peb.ProcessEvent(f), ele.ProcessEvent(f) })
                {
                    if (e != null)
                        events.Add(n + " " + e);
                }
                total += (n < 20 || n % 2 == 1) ? 200 : 0;
            }

            CollectionAssert.AreEqual(new[] { "8 BrnOn", "8 LO2On" }, events);
        }
    }
}
