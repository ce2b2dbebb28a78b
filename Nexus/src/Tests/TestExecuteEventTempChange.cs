/*
 * Checks that ExecuteEventTempChange reports Temp whenever FinalTemp gets a new non-null reading
 * and stays quiet while the reading is unchanged or missing. Both tests start from a null reading
 * and a Reset and step the frame time in one-second increments. They differ only in whether a null
 * gap, the tests' network-error case, comes between the two values.
 */
using System;
using System.Collections;
using NUnit.Framework;
using System.Diagnostics.CodeAnalysis;

namespace Nexus.Tests
{
  [TestFixture()]
  public class TestExecuteEventTempChange
  {
    private Frame f;

    private Frame CreateFrame()
    {
      Frame frame = new Frame();
      ArrayList tagList = new ArrayList();

      tagList.Add(new TagMetaData("FinalTemp"
            , "x"
            , "System.Single"
            , null
            , 1f
            , Transformation.None
            , null
            , (byte?)null));
      frame.Add(tagList);

      return frame;
    }


    [Test()]
    public void TemperatureReading()
    {
      f = CreateFrame();
      ExecuteEventTempChange evt = new ExecuteEventTempChange(null, false);

      // Set a null value to initialize the tag
      f["FinalTemp"] = null;
      // Reset runs after the tag is nulled, so the event starts from a frame with no reading and
      // must not fire on it.
      evt.Reset();
      Assert.IsNull(evt.ProcessEvent(f), "No event should fire on startup");

      // Set an actual value
      f.DateTime = DateTime.Now;
      f["FinalTemp"] = 2900;

      // The first real reading, 2900, fires Temp on the very first frame that carries it, with no
      // waiting period.
      Assert.AreEqual("Temp",evt.ProcessEvent(f), "Temp event should have fired");

      for (int i = 0; i < 100; i++)
      {
        f.DateTime = f.DateTime.AddSeconds(1);
        Assert.IsNull(evt.ProcessEvent(f), String.Format(System.Globalization.CultureInfo.InvariantCulture, "No event should fire yet (iteration {0})", i));
      }

      f.DateTime = f.DateTime.AddSeconds(1);
      // A change from 2900 to 3000 fires at once, after 100 s of the same value produced nothing.
      f["FinalTemp"] = 3000;

      Assert.AreEqual("Temp", evt.ProcessEvent(f), "Temp event should have fired");

      for (int i = 0; i < 100; i++)
      {
        f.DateTime = f.DateTime.AddSeconds(1);
        Assert.IsNull(evt.ProcessEvent(f), String.Format(System.Globalization.CultureInfo.InvariantCulture, "No event should fire yet (iteration {0})", i));
      }
    }
    [Test()]
    public void TemperatureReadingWithNetworkTimeout()
    {
      f = CreateFrame();
      ExecuteEventTempChange evt = new ExecuteEventTempChange(null, false);

      // Set a null value to initialize the tag
      f["FinalTemp"] = null;
      evt.Reset();
      Assert.IsNull(evt.ProcessEvent(f), "No event should fire on startup");

      // Set an actual value
      f.DateTime = DateTime.Now;
      f["FinalTemp"] = 2900;

      Assert.AreEqual("Temp",evt.ProcessEvent(f), "Temp event should have fired");

      for (int i = 0; i < 100; i++)
      {
        f.DateTime = f.DateTime.AddSeconds(1);
        Assert.IsNull(evt.ProcessEvent(f), String.Format(System.Globalization.CultureInfo.InvariantCulture, "No event should fire yet (iteration {0})", i));
      }

      f.DateTime = f.DateTime.AddSeconds(1);
      f["FinalTemp"] = null;

      // A null reading in the middle of the run must not count as a change.
      Assert.IsNull(evt.ProcessEvent(f), "Temp event should have NOT fired on network error");

      for (int i = 0; i < 100; i++)
      {
        f.DateTime = f.DateTime.AddSeconds(1);
        Assert.IsNull(evt.ProcessEvent(f), String.Format(System.Globalization.CultureInfo.InvariantCulture, "No event should fire yet (iteration {0})", i));
      }

      f.DateTime = f.DateTime.AddSeconds(1);
      f["FinalTemp"] = 3000;

      // After 101 s of null readings, 3000 fires Temp, so a value arriving after a gap is reported
      // even though the gap itself raised no event.
      Assert.AreEqual("Temp", evt.ProcessEvent(f), "Temp event should have fired");

      for (int i = 0; i < 100; i++)
      {
        f.DateTime = f.DateTime.AddSeconds(1);
        Assert.IsNull(evt.ProcessEvent(f), String.Format(System.Globalization.CultureInfo.InvariantCulture, "No event should fire yet (iteration {0})", i));
      }
    }
  }
}
