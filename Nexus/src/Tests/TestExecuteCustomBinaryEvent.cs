/*
 * Unit tests for ExecuteCustomBinaryEvent, driven by writing tag values into a Frame and calling
 * ProcessEvent. The tests expect "UDFB+n" on a rise, "UDFB-n" on a fall, and null when the value
 * has not changed since the previous call. Each detector is built with its number n, from 1 to 8,
 * and is expected to follow the tags named from that number. The three tests cover a lone
 * detector, all eight sharing one frame, and all eight fed only through the shared UDFBinaryEvents
 * byte, one bit per detector.
 */
using System;
using System.Collections;
using System.Globalization;
using NUnit.Framework;

namespace Nexus.Tests
{
    [TestFixture]
	public class TestExecuteCustomBinaryEvent
	{
		public TestExecuteCustomBinaryEvent()
		{
		}

        [Test]
        public void OneAtATimeUdfBinaryN()
        {
            // Each pass builds a new Frame and detector, so no state carries over between numbers,
            // and only the two tags for this n are registered.
            for (int n = 1; n <= 8; n++)
            {
                Frame frame = new Frame();
                ExecuteCustomBinaryEvent pbinary = new ExecuteCustomBinaryEvent(null, n, false);

                ArrayList al = new ArrayList();
                string tag = "UDFBinary" + n.ToString(CultureInfo.InvariantCulture);
                string tagOn = tag + "OnTime";
                // UDFBinary{n} holds the state as a byte; UDFBinary{n}OnTime is registered beside
                // it as a Single but is never written or checked here.
                al.Add(new TagMetaData(tag, "x", "System.Byte", null, 1.0f));
                al.Add(new TagMetaData(tagOn, "x", "System.Single", null, 1.0f));
                frame.Add(al);

                pbinary.Reset();
                frame[tag] = 0;
                // After Reset a value of 0 gives no event, so the detector is expected to start in
                // the off state.
                Assert.IsNull(pbinary.ProcessEvent(frame), String.Format(CultureInfo.InvariantCulture, "No event should fire yet ({0})", n));
                frame[tag] = 1;
                Assert.AreEqual("UDFB+" + n.ToString(CultureInfo.InvariantCulture), pbinary.ProcessEvent(frame), String.Format(CultureInfo.InvariantCulture, "UDFB+{0} event should have fired", n));
                // A second call with the same value must return null, because events mark changes
                // rather than levels.
                Assert.IsNull(pbinary.ProcessEvent(frame), String.Format(CultureInfo.InvariantCulture, "No event should fire yet ({0})", n));
                frame[tag] = 0;
                Assert.AreEqual("UDFB-" + n.ToString(CultureInfo.InvariantCulture), pbinary.ProcessEvent(frame), String.Format(CultureInfo.InvariantCulture, "UDFB-{0} event should have fired", n));
                Assert.IsNull(pbinary.ProcessEvent(frame), String.Format(CultureInfo.InvariantCulture, "No event should have fired ({0})", n));
            }
        }

        [Test]
        public void AllAtOnceUdfBinaryN()
        {
            // One frame carries both tags for every number, so each detector must react only to
            // its own tag while the others change alongside it.
            Frame frame = new Frame();
            ExecuteCustomBinaryEvent[] pbinary = new ExecuteCustomBinaryEvent[8];

            ArrayList al = new ArrayList();
            string tagbase = "UDFBinary";
            for (int n = 1; n <= 8; n++)
            {
                pbinary[n - 1] = new ExecuteCustomBinaryEvent(null, n, false);
                al.Add(new TagMetaData(tagbase + n.ToString(CultureInfo.InvariantCulture), "x", "System.Byte", null, 1.0f));
                al.Add(new TagMetaData(tagbase + n.ToString(CultureInfo.InvariantCulture) + "OnTime", "x", "System.Single", null, 1.0f));
            }
            frame.Add(al);

            for (int n = 1; n <= 8; n++)
            {
                pbinary[n - 1].Reset();
            }

            for (int n = 1; n <= 8; n++)
            {
                frame[tagbase + n.ToString(CultureInfo.InvariantCulture)] = 0;
            }
            // The zeros are overwritten by 123 before any ProcessEvent call, so each detector
            // first sees 123 right after Reset. The expected UDFB+ shows that any non-zero value,
            // not only 1, counts as on.
            for (int n = 1; n <= 8; n++)
            {
                frame[tagbase + n.ToString(CultureInfo.InvariantCulture)] = 123;
            }
            for (int n = 1; n <= 8; n++)
            {
                // Each detector is called twice on the same frame: the first call reports the rise
                // and the second must find no change.
                Assert.AreEqual("UDFB+" + n.ToString(CultureInfo.InvariantCulture), pbinary[n - 1].ProcessEvent(frame), String.Format(CultureInfo.InvariantCulture, "UDFB+{0} event should have fired", n));
                Assert.IsNull(pbinary[n - 1].ProcessEvent(frame), String.Format(CultureInfo.InvariantCulture, "No event should fire yet ({0})", n));
            }

            for (int n = 1; n <= 8; n++)
            {
                frame[tagbase + n.ToString(CultureInfo.InvariantCulture)] = 0;
            }
            for (int n = 1; n <= 8; n++)
            {
                Assert.AreEqual("UDFB-" + n.ToString(CultureInfo.InvariantCulture), pbinary[n - 1].ProcessEvent(frame), String.Format(CultureInfo.InvariantCulture, "UDFB-{0} event should have fired", n));
                Assert.IsNull(pbinary[n - 1].ProcessEvent(frame), String.Format(CultureInfo.InvariantCulture, "No event should fire yet ({0})", n));
            }
        }

        [Test]
        public void OneAtATimeUdfBinaryEvents()
        {
            // pattern starts at 1 and is shifted left once per pass, so pass n sets only bit n-1
            // of UDFBinaryEvents (1, 2, 4 ... 128), which still fits the byte tag.
            int pattern = 1;
            Frame frame = new Frame();
            ArrayList al = new ArrayList();
            ExecuteCustomBinaryEvent[] pbinary = new ExecuteCustomBinaryEvent[8];

            string tagbase = "UDFBinary";
            for (int n = 1; n <= 8; n++)
            {
                pbinary[n - 1] = new ExecuteCustomBinaryEvent(null, n, false);
                al.Add(new TagMetaData(tagbase + n.ToString(CultureInfo.InvariantCulture), "x", "System.Byte", null, 1.0f));
                al.Add(new TagMetaData(tagbase + n.ToString(CultureInfo.InvariantCulture) + "OnTime", "x", "System.Single", null, 1.0f));
            }
            // The chained assignment also sets tagbase, which is not read after this point. The
            // per-number tags are never written in this test, so every edge comes from
            // UDFBinaryEvents.
            string tag = tagbase = "UDFBinaryEvents";
            al.Add(new TagMetaData(tag, "x", "System.Byte", null, 1.0f));
            frame.Add(al);

            for (int n = 1; n <= 8; n++)
            {
                pbinary[n - 1].Reset();
                frame[tag] = 0;
                Assert.IsNull(pbinary[n - 1].ProcessEvent(frame), String.Format(CultureInfo.InvariantCulture, "No event should fire yet ({0})", n));
                frame[tag] = pattern;
                Assert.AreEqual("UDFB+" + n.ToString(CultureInfo.InvariantCulture), pbinary[n - 1].ProcessEvent(frame), String.Format(CultureInfo.InvariantCulture, "UDFB+{0} event should have fired", n));
                Assert.IsNull(pbinary[n - 1].ProcessEvent(frame), String.Format(CultureInfo.InvariantCulture, "No event should fire yet ({0})", n));
                // With only bit n-1 set, every other detector must stay silent. Detectors with m
                // above n have not been Reset yet in this test, and those below n were left off by
                // their own pass.
                for (int m = 1; m <= 8; m++)
                {
                    if (n != m)
                    {
                        Assert.IsNull(pbinary[m - 1].ProcessEvent(frame), String.Format(CultureInfo.InvariantCulture, "No event should have fired ({0},{1})", n, m));
                    }
                }
                // Clearing the byte must give the fall event for detector n alone. The others
                // already saw bit n-1 set without reacting, and must report nothing when it goes.
                frame[tag] = 0;
                Assert.AreEqual("UDFB-" + n.ToString(CultureInfo.InvariantCulture), pbinary[n - 1].ProcessEvent(frame), String.Format(CultureInfo.InvariantCulture, "UDFB-{0} event should have fired", n));
                Assert.IsNull(pbinary[n - 1].ProcessEvent(frame), String.Format(CultureInfo.InvariantCulture, "No event should have fired ({0})", n));
                for (int m = 1; m <= 8; m++)
                {
                    if (n != m)
                    {
                        Assert.IsNull(pbinary[m - 1].ProcessEvent(frame), String.Format(CultureInfo.InvariantCulture, "No event should have fired ({0},{1})", n, m));
                    }
                }
                pattern <<= 1;
            }
        }
    }
}
