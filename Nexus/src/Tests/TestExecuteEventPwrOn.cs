/*
 * Checks that ExecuteEventPwrOn reports PwrOn when AvgPriI rises to 1000 from its unset start. It
 * stays silent while that value holds and reports PwrOff when the value drops to 99.
 */
using System;
using System.Collections;
using NUnit.Framework;

namespace Nexus.Tests
{
    [TestFixture]
    public class TestExecuteEventPwrOn
    {

        [Test]
        public void On_Off_Sequence()
        {
            Frame f = new Frame();
            ExecuteEventPwrOn enp = new ExecuteEventPwrOn(null, false);
            ArrayList al = new ArrayList();
            al.Add(new TagMetaData("AvgPriI", "x", "System.Single", null, 1.0f));
            f.Add(al);

            enp.Reset();
            Assert.IsNull(enp.ProcessEvent(f), "No event should fire yet");
            f["AvgPriI"] = 1000f;
            Assert.AreEqual("PwrOn", enp.ProcessEvent(f), "PwrOn event should have fired");
            // Writing the same 1000 again is no change, so null is expected before the drop.
            f["AvgPriI"] = 1000f;
            Assert.IsNull(enp.ProcessEvent(f), "No event should fire yet");
            f["AvgPriI"] = 99f;
            Assert.AreEqual("PwrOff", enp.ProcessEvent(f), "PwrOff event should have fired");

        }

    }
}
