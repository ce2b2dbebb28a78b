/*
 * ExecuteEventRoof must turn a RoofPosition change from 1 to 0 into a single RoofO event.
 */
using System;
using System.Collections;
using NUnit.Framework;

namespace Nexus.Tests
{
    [TestFixture]
    public class TestExecuteEventRoof
    {
        [Test]
        public void OpenRoof()
        {
            Frame f = new Frame();
            ExecuteEventRoof er = new ExecuteEventRoof(null, false);
            ArrayList al = new ArrayList();
            al.Add(new TagMetaData("RoofPosition", "x", "System.Byte", null, 1.0f));
            f.Add(al);

            er.Reset();
            // Starting at 1 gives no event. The return to 1 at the end is expected to give none
            // either, so only the move to 0 is reported.
            f["RoofPosition"] = 1;
            Assert.IsNull(er.ProcessEvent(f), "No event should fire yet");
            f["RoofPosition"] = 0;
            Assert.AreEqual("RoofO", er.ProcessEvent(f), "RoofO event should have fired");
            Assert.IsNull(er.ProcessEvent(f), "No event should fire yet");
            f["RoofPosition"] = 1;
            Assert.IsNull(er.ProcessEvent(f), "No event should have fired");
        }
    }
}
