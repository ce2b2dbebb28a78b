/*
 * Drives ExecuteEventSinglePhasing through a scripted timeline once per phase A, B and C, reusing
 * one Frame whose tags hold three secondary currents, the average primary current, and per-phase
 * single-phasing time and count outputs. Each pass resets the event and feeds nominal readings one
 * second apart. It then drops one secondary current until SngOn comes back, restores it for
 * SngOff, and checks the time and count tags the event wrote into the frame. Timestamps advance
 * only by explicit AddSeconds steps, so elapsed time never depends on how long the test itself
 * takes.
 */
using System;
using System.Collections;
using NUnit.Framework;
using System.Diagnostics.CodeAnalysis;

namespace Nexus.Tests
{
  [TestFixture()]
  public class TestExecuteEventSinglePhasing
  {
    [Test()]
    public void On_Off_Sequence()
    {
      Frame SPEventFrame = new Frame();
      ExecuteEventSinglePhasing singlePhaseEvent = new ExecuteEventSinglePhasing(null, false, 0, 0, false);
      ArrayList i8TagList = new ArrayList();

      // Create I8 tag list
      i8TagList.Add(new TagMetaData("SecIA"
            , "x"
            , "System.Single"
            , null
            , 1f
            , Transformation.None
            , null
            , (byte?)null));
      i8TagList.Add(new TagMetaData("SecIB"
            , "x"
            , "System.Single"
            , null
            , 1f
            , Transformation.None
            , null
            , (byte?)null));
      i8TagList.Add(new TagMetaData("SecIC"
            , "x"
            , "System.Single"
            , null
            , 1f
            , Transformation.None
            , null
            , (byte?)null));
      i8TagList.Add(new TagMetaData("AvgPriI"
            , "x"
            , "System.Single"
            , null
            , 1f
            , Transformation.None
            , null
            , (byte?)null));
      i8TagList.Add(new TagMetaData("SinglePTimeA"
            , "x"
            , "System.Single"
            , null
            , 1f
            , Transformation.None
            , null
            , (byte?)null));
      i8TagList.Add(new TagMetaData("SinglePTimeB"
            , "x"
            , "System.Single"
            , null
            , 1f
            , Transformation.None
            , null
            , (byte?)null));
      i8TagList.Add(new TagMetaData("SinglePTimeC"
            , "x"
            , "System.Single"
            , null
            , 1f
            , Transformation.None
            , null
            , (byte?)null));
      i8TagList.Add(new TagMetaData("SinglePCntA"
            , "x"
            , "System.Single"
            , null
            , 1f
            , Transformation.None
            , null
            , (byte?)null));
      i8TagList.Add(new TagMetaData("SinglePCntB"
            , "x"
            , "System.Single"
            , null
            , 1f
            , Transformation.None
            , null
            , (byte?)null));
      i8TagList.Add(new TagMetaData("SinglePCntC"
            , "x"
            , "System.Single"
            , null
            , 1f
            , Transformation.None
            , null
            , (byte?)null));
      // Read on every frame (used on the DC path only); left null here.
      i8TagList.Add(new TagMetaData("kWtot", "x", "System.Single", null, 1f, Transformation.None, null, (byte?)null));
      i8TagList.Add(new TagMetaData("AvgSecI", "x", "System.Single", null, 1f, Transformation.None, null, (byte?)null));
      SPEventFrame.Add(i8TagList);

      // Go through each i8 phase
      for (int i8Phase = 1; i8Phase <= 3; i8Phase++)
      {
        // Maps pass 1, 2, 3 to "A", "B", "C", the suffix shared by the SecI, SinglePTime and
        // SinglePCnt tag names.
        string currentI8Tag = @"ABC"[i8Phase - 1].ToString();

        // Start fresh/cold start
        singlePhaseEvent.Reset();

        // Reset just above puts the event back to a cold start, and this first frame, with every
        // current at 99, must not fire.
        SPEventFrame["AvgPriI"] = 99f;
        SPEventFrame["SecIA"] = 99f;
        SPEventFrame["SecIB"] = 99f;
        SPEventFrame["SecIC"] = 99f;
        Assert.IsNull(singlePhaseEvent.ProcessEvent(SPEventFrame), String.Format(System.Globalization.CultureInfo.InvariantCulture, "Phase {0} : Event should not fire yet",i8Phase));

        // The timeline starts at the wall clock; every later frame is stamped by adding whole
        // seconds, which keeps the 60-second check below exact.
        SPEventFrame.DateTime = DateTime.Now;
        SPEventFrame["AvgPriI"] = 1000f;
        SPEventFrame["SecIA"] = 10000f;
        SPEventFrame["SecIB"] = 10000f;
        SPEventFrame["SecIC"] = 10000f;
        Assert.IsNull(singlePhaseEvent.ProcessEvent(SPEventFrame), String.Format(System.Globalization.CultureInfo.InvariantCulture, "Phase {0} : Event should not fire yet",i8Phase));

        // Stable run for > 1 minute
        for (int i=0; i<100; i++)
        {
          // 100 frames one second apart give a nominal run of 100 s, all with the three
          // secondaries at 10000 and no event.
          SPEventFrame.DateTime = SPEventFrame.DateTime.AddSeconds(1);
          Assert.IsNull(singlePhaseEvent.ProcessEvent(SPEventFrame), String.Format(System.Globalization.CultureInfo.InvariantCulture, "Phase {0} : Normal run; Event should not fire yet at iteration {1}", i8Phase,i));
        }

        // Single phasing
        SPEventFrame["SecI"+currentI8Tag] = 2000f;

        // After the drop to 2000, 59 frames one second apart must stay quiet; the last of them is
        // stamped 59 s after the final nominal frame.
        for (int i=0; i<59; i++)
        {
          SPEventFrame.DateTime = SPEventFrame.DateTime.AddSeconds(1);
          Assert.IsNull(singlePhaseEvent.ProcessEvent(SPEventFrame), String.Format(System.Globalization.CultureInfo.InvariantCulture, "Phase {0} : SP run; Event should not fire yet at iteration {1}", i8Phase,i));
        }
        // SngOn is expected on the 60th low-current frame, which reuses the previous timestamp
        // because nothing advances it here.
        Assert.AreEqual("SngOn", singlePhaseEvent.ProcessEvent(SPEventFrame), String.Format(System.Globalization.CultureInfo.InvariantCulture, "Phase {0} : SngOn should have fired", i8Phase));

        // Nominal again
        SPEventFrame["SecI"+currentI8Tag] = 10000f;
        // Restoring the phase to 10000 on the same timestamp must return SngOff at once, with no
        // settling delay.
        Assert.AreEqual("SngOff", singlePhaseEvent.ProcessEvent(SPEventFrame), String.Format(System.Globalization.CultureInfo.InvariantCulture, "Phase {0} : SngOff should have fired", i8Phase));

        // Check single phase timer & counters
        for (int i=1; i<=3; i++)
        {
          // Check timer
          currentI8Tag = @"ABC"[i - 1].ToString();

          Single SPCnt = (Single)SPEventFrame["SinglePCnt" + currentI8Tag];
          // The time tag is scaled by 60 before comparing, so the expected 60 means the stored
          // value is 1.
          Single SPTime = (Single)SPEventFrame["SinglePTime" + currentI8Tag] * 60;
          // Only the phase dropped in this pass may show count 1 and time 60; the other two must
          // read 0 although an earlier pass left 1 in this shared frame and the test never clears
          // them.
          if (i == i8Phase)
          {
            Assert.AreEqual(1f, SPCnt, String.Format(System.Globalization.CultureInfo.InvariantCulture, "Phase {0} : Counter {1} is not correct", i8Phase, i));
            Assert.AreEqual(60f, SPTime, String.Format(System.Globalization.CultureInfo.InvariantCulture, "Phase {0} : Time {1} is not correct", i8Phase, i));
          }
          else
          {
            Assert.AreEqual(0f, SPCnt, String.Format(System.Globalization.CultureInfo.InvariantCulture, "Phase {0} : Counter {1} is not correct", i8Phase, i));
            Assert.AreEqual(0f, SPTime, String.Format(System.Globalization.CultureInfo.InvariantCulture, "Phase {0} : Time {1} is not correct", i8Phase, i));
          }
        }
      }
    }
  }
}
