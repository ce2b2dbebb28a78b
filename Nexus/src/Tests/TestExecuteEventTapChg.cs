/*
 * Feeds ExecuteEventTapChg a timeline in which one tap position (furnace, reactor or substation)
 * rises step by step and then settles, and checks that TapChg is reported only once the value has
 * stayed put. Each test builds a fresh frame with the three tap tags set to null and resets a new
 * event. It then hands the event to Change_Tap, which works on the frame through the shared field
 * f.
 */
using System;
using System.Collections;
using NUnit.Framework;
using System.Diagnostics.CodeAnalysis;

namespace Nexus.Tests
{
  [TestFixture()]
  public class TestExecuteEventTapChg
  {
    private Frame f;

    private Frame CreateFrame()
    {
      Frame frame = new Frame();
      ArrayList tagList = new ArrayList();

      tagList.Add(new TagMetaData("FurnaceTap"
            , "x"
            , "System.Byte"
            , null
            , 1f
            , Transformation.None
            , null
            , (byte?)null));
      tagList.Add(new TagMetaData("ReactorTap"
            , "x"
            , "System.Byte"
            , null
            , 1f
            , Transformation.None
            , null
            , (byte?)null));
      tagList.Add(new TagMetaData("SubstationTap"
            , "x"
            , "System.Byte"
            , null
            , 1f
            , Transformation.None
            , null
            , (byte?)null));
      frame.Add(tagList);

      // Every tap starts null; Change_Tap gives only the tap under test a value, so the other two
      // stay null through the whole run.
      frame["FurnaceTap"] = null;
      frame["ReactorTap"] = null;
      frame["SubstationTap"] = null;

      return frame;
    }


    [Test()]
    public void FceTap_Change()
    {
      f = CreateFrame();
      ExecuteEventTapChg evt = new ExecuteEventTapChg(null, false);
      evt.Reset();
      Change_Tap(evt, "FurnaceTap");
    }


    [Test()]
    public void ReactorTap_Change()
    {
      f = CreateFrame();
      ExecuteEventTapChg evt = new ExecuteEventTapChg(null, false);
      evt.Reset();
      Change_Tap(evt, "ReactorTap");
    }


    [Test()]
    public void SubstationTap_Change()
    {
      f = CreateFrame();
      ExecuteEventTapChg evt = new ExecuteEventTapChg(null, false);
      evt.Reset();
      Change_Tap(evt, "SubstationTap");
    }


    /// <summary>
    /// Needs f to be set by the caller first; the tap goes from 1 to 11 over ten one-second steps
    /// and then to 12.
    /// </summary>
    public void Change_Tap(ExecuteEvents evt, string varName)
    {
      if (evt == null)
      {
        throw new ArgumentNullException("evt");
      }

      //--- Init
      f.DateTime = DateTime.Now;
      // The tap under test starts at 1 and holds there for 16 one-second frames, none of which may
      // fire.
      f[varName] = 1;

      // Stable at the beggining
      for (int i = 0; i < 16; i++)
      {
        f.DateTime = f.DateTime.AddSeconds(1);
        Assert.IsNull(evt.ProcessEvent(f), String.Format(System.Globalization.CultureInfo.InvariantCulture, "No event should fire on startup ({0}, iteration {1})", varName, i));
      }

      //--- Stage 1 : 10 tap steps (here between the initial and final TAP)
      for (int i = 0; i < 10; i++)
      {
        f[varName] = (int)f[varName] + 1;

        f.DateTime = f.DateTime.AddSeconds(1);
        Assert.IsNull(evt.ProcessEvent(f), String.Format(System.Globalization.CultureInfo.InvariantCulture, "No event should fire during tap change sequence ({0}, iteration {1})", varName, i));
      }

      // Final increment
      f[varName] = (int)f[varName] + 1;

      //--- Stage 2 : Stable again for 15 iterations
      for (int i = 0; i < 15; i++)
      {
        // The final increment to 12 is not processed on its own; these 15 frames at 12 must stay
        // quiet.
        f.DateTime = f.DateTime.AddSeconds(1);
        Assert.IsNull(evt.ProcessEvent(f), String.Format(System.Globalization.CultureInfo.InvariantCulture, "No event should fire during stabilization ({0}, iteration {1})", varName, i));
      }

      //--- Stage 3 : Final change detection
      Assert.AreEqual("TapChg", evt.ProcessEvent(f), String.Format(System.Globalization.CultureInfo.InvariantCulture, "TapChg event should have fired ({0})", varName));

      // TapChg comes on the 16th frame at 12, sharing the 15th frame's timestamp; a further call
      // at that same timestamp must return null, so the change is reported once.
      Assert.IsNull(evt.ProcessEvent(f), String.Format(System.Globalization.CultureInfo.InvariantCulture, "No event should fire yet ({0})", varName));
    }
  }
}
