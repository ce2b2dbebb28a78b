/*
 * Checks that ExecuteEventStart returns a non-null event on the first frame it processes and null
 * on the frames after it, and that Reset rearms it so the next frame fires again. The frame is
 * empty and reused unchanged, so firing depends only on call order.
 */
using NUnit.Framework;
using System.Diagnostics.CodeAnalysis;

namespace Nexus.Tests
{
  [TestFixture()]
  public class TestExecuteEventStart
  {
    [Test()]
    public void ColdStart()
    {
      Frame frame = new Frame();
      ExecuteEventStart evt = new ExecuteEventStart(null, false);

      Assert.IsNotNull(evt.ProcessEvent(frame), "Start event should have occurred");
    }


    [Test()]
    public void Start_Reset_Sequence()
    {
      Frame frame = new Frame();
      ExecuteEventStart evt = new ExecuteEventStart(null, false);

      // Start
      Assert.IsNotNull(evt.ProcessEvent(frame), "Start event should have occurred");
      Assert.IsNull(evt.ProcessEvent(frame), "Start event should NOT have occurred");
      Assert.IsNull(evt.ProcessEvent(frame), "Start event should NOT have occurred (2)");

      // Reset, it should restart
      evt.Reset();
      Assert.IsNotNull(evt.ProcessEvent(frame), "After Reset, Start event should have occurred");
      Assert.IsNull(evt.ProcessEvent(frame), "After Reset, Start event should NOT have occurred");
      Assert.IsNull(evt.ProcessEvent(frame), "After Reset, Start event should NOT have occurred (2)");
    }
  }
}
