/*
 * Tests the frame executors over the frame that ModelBuilder arranges from a new Model with
 * TapConfig.xml loaded into its tap ratios. Read hands reader frames to the FrameArrange, meter as
 * reader 0 and OPC as reader 1, with a FrameEventArgs built through reflection. Executors added to
 * a FrameExecute then run on each published frame, and Done counts the frames that reach the end
 * of the chain. Diagnostics collects trace lines, which serve as assertion messages. The other
 * tests run a single executor on a cloned frame: the custom formula file, end of heat by heat
 * number, and the cost table sent once per update marker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MessageCore;
using ModuleRelay;
using NUnit.Framework;

namespace Nexus.Tests
{
    /// <summary>
    /// The executors EngineProd chains, over the frame ModelBuilder arranges from the
    /// shipped NexusVariables.xml and meter map.
    /// </summary>
    [TestFixture]
    public class TestEngine
    {
        /// <summary>
        /// Keeps only whole trace lines; the list is locked because executors may trace from their
        /// own thread.
        /// </summary>
        private class Diagnostics : TraceListener
        {
            public readonly List<string> Lines = new List<string>();
            public override void Write(string message) { }
            public override void WriteLine(string message) { lock (Lines) Lines.Add(message); }
        }

        /// <summary>Last in the chain: counts the frames that went through every executor.</summary>
        private class Done : IExecute
        {
            /// <summary>
            /// Guarded by a lock on the Done instance; PulseAll wakes the test waiting for all
            /// frames.
            /// </summary>
            public int Count;
            public void Execute(Frame frame)
            {
                lock (this) { Count++; Monitor.PulseAll(this); }
            }
        }

        private Model _model;
        private ModelBuilder _builder;
        private FrameArrange _arrange;

        [SetUp]
        public void SetUp()
        {
            // What Model.Load gives a new installation.
            _model = new Model();
            // The settings singleton gets this test's model settings.
            SharedSettings.Instance.ActiveSettingsModel = _model.Settings;
            _model.SelectVariables.Initialize();
            // Loads the tap table from the test folder into the model's TapRatios data set.
            _model.Settings.TapRatios.ReadXml(Path.Combine(TestContext.CurrentContext.TestDirectory, "TapConfig.xml"));
            _builder = new ModelBuilder(_model);
            _arrange = _builder.BuildFrameArrange();
        }

        /// <summary>A reader's frame with the tags of its model, as the Scheduler and OPCReader fill it.</summary>
        private static Frame ReaderFrame(IEnumerable tags)
        {
            var list = new ArrayList();
            foreach (object tag in tags)
            {
                // A MatcherTag contributes its TagMetaData; every other entry is added as it is.
                list.Add(tag is MatcherTag matcher ? matcher.TagMetaData : tag);
            }
            var frame = new Frame();
            frame.Add(list);
            return frame;
        }

        /// <summary>Hands a reader's frame to the FrameArrange the way the Scheduler does (reader 0 publishes).</summary>
        private void Read(Frame frame, int reader)
        {
            // FrameEventArgs is created by name from the Nexus assembly, with the reader index as
            // its constructor argument.
            object args = Activator.CreateInstance(typeof(Frame).Assembly.GetType("Nexus.FrameEventArgs"), reader);
            _arrange.Handler(frame, (EventArgs)args);
        }

        [Test]
        public void PowerOnTapChangeAndEndOfHeatGiveEventsAndOneSummary()
        {
            FrameExecute execute = _builder.BuildFrameExecute(_arrange);
            var sent = new List<FrameContainer>();
            int shutdowns = 0;
            DBWriterEventHandler handler = (f, e) => { lock (sent) sent.Add(new FrameContainer(f, e.FrameType)); };

            // EngineProd.Start's chain up to the raw and publisher steps.
            ExecuteScale scale = new ExecuteScale();
            scale.Initialize(_arrange.VariableArray);
            execute.Add(scale);
            execute.Add(new ExecCustomCalc(Builder.BuildCustomizedCalculationsModel()));
            execute.Add(new ExecuteCTPTScale(false));
            execute.Add(new ExecuteSF(_model.Settings.NexusHarmonicsBlock, false));
            // Sent containers are collected under a lock, and each shutdown call increments the
            // counter.
            execute.Add(new ExecuteCalc(_model.Settings, handler, () => shutdowns++, false));
            execute.Add(new ExecuteCostInformation(false));
            var done = new Done();
            execute.Add(done);

            var diagnostics = new Diagnostics();
            Trace.Listeners.Add(diagnostics);
            Frame meter = ReaderFrame(_model.DriverModel);
            Frame opc = ReaderFrame(_builder.BuildOPCTags());
            const int frames = 40;
            execute.Start();
            try
            {
                // CT 1000:5 gives a ratio of 200; PT 1:1 leaves voltage unscaled.
                meter["CTRatioNum"] = 1000;
                meter["CTRatioDen"] = 5;
                meter["PTRatioNum"] = 1;
                meter["PTRatioDen"] = 1;
                opc["HeatNumber"] = 4711;
                // The end-of-heat count starts at 7 and becomes 8 in the last frame.
                opc["EndOfHeat"] = 7;
                opc["ReactorTap"] = (byte)1;
                opc["SubstationTap"] = (byte)1;
                DateTime start = new DateTime(2024, 3, 1, 6, 0, 0, DateTimeKind.Utc);
                ulong wattHours = 12000000;
                for (int i = 0; i < frames; i++)
                {
                    // Off, on at tap 1 from the third minute, tap 2 from minute 20, off with a
                    // new end-of-heat count in the last minute.
                    bool on = i >= 2 && i < frames - 1;
                    opc["FurnaceTap"] = (byte)(i < 20 ? 1 : 2);
                    if (i == frames - 1)
                    {
                        opc["EndOfHeat"] = 8;
                    }
                    // The OPC frame goes in before the meter frame, so the frame that reader 0
                    // publishes carries this minute's OPC values.
                    Read(opc, 1);
                    float amps = on ? 2.5f : 0f; // x CT 200 = 500 A primary
                    foreach (string phase in new[] { "Ia", "Ib", "Ic" })
                    {
                        meter[phase] = amps;
                    }
                    foreach (string line in new[] { "Vllab", "Vllbc", "Vllca" })
                    {
                        meter[line] = 34500f;
                    }
                    meter["kWtot"] = on ? 150000f : 0f; // secondary W: 150 kW x 200 = 30 MW
                    meter["kVAtot"] = on ? 187500f : 0f;
                    // 30 MW for one minute is 500000 Wh, or 0.5 MWh.
                    wattHours += on ? 500000UL : 0UL; // a minute at 30 MW
                    meter["RWattHour"] = wattHours;
                    // Each frame is stamped one minute after the previous one.
                    meter.DateTime = start.AddMinutes(i);
                    Read(meter, 0);
                }
                lock (done)
                {
                    // Stops when all 40 frames are counted or when a 10 s wait passes without a
                    // pulse.
                    while (done.Count < frames && Monitor.Wait(done, 10000)) { }
                }
            }
            finally
            {
                execute.Stop();
                Trace.Listeners.Remove(diagnostics);
            }

            Assert.AreEqual(frames, done.Count, string.Join("\n", diagnostics.Lines));
            // No trace line from the chain may name FrameExecute.
            Assert.IsFalse(diagnostics.Lines.Exists(l => l.Contains("FrameExecute")), string.Join("\n", diagnostics.Lines));
            List<string> events = sent.FindAll(c => c.FrameType == FrameType.HeatEvent).ConvertAll(c => (string)c.Frame["EventCode"]);
            CollectionAssert.IsSubsetOf(new[] { "Start", "PwrOn", "TapChg", "PwrOff" }, events);
            Assert.Less(events.IndexOf("PwrOn"), events.IndexOf("TapChg"));
            FrameContainer tapChange = sent.Find(c => c.FrameType == FrameType.HeatEvent && (string)c.Frame["EventCode"] == "TapChg");
            // The tap change happens at i = 20, so its event frame shows tap 2.
            Assert.AreEqual(2, tapChange.Frame["FurnaceTap"]);

            List<FrameContainer> summaries = sent.FindAll(c => c.FrameType == FrameType.HeatSummary);
            Assert.AreEqual(1, summaries.Count);
            Frame summary = summaries[0].Frame;
            Assert.AreEqual(4711, summary["HeatNumber"]);
            // 37 minutes at 30 MW, and 500 A primary from 2.5 A on a 1000:5 CT.
            Assert.AreEqual(18.5f, (float)summary["MWH"], 0.01f);
            // 2.5 A secondary times 200 is 500 A primary.
            Assert.AreEqual(500f, (float)summary["AvgPriI"], 0.01f);
            // 150000 W secondary times 200 is 30000000 W, which is 30000 kW.
            Assert.AreEqual(30000f, (float)summary["MaxkWtot"], 0.1f);
            // The furnace was switched on once.
            Assert.AreEqual(1, summary["ArcStartCounter"]);
            // Exactly one shutdown callback over the whole run.
            Assert.AreEqual(1, shutdowns);
        }

        [Test]
        public void FormulaFileIsEvaluatedIntoItsOutputVariable()
        {
            // CustomCalculations.txt, named by FileCustomCalculations: PFCustom=kWtot/kVAtot.
            var calc = new ExecCustomCalc(Builder.BuildCustomizedCalculationsModel());
            Frame frame = _arrange.CloneFrame();
            frame["kWtot"] = 30000f;
            frame["kVAtot"] = 37500f;

            calc.Execute(frame);

            // 30000 / 37500 = 0.8.
            Assert.AreEqual(0.8f, (float)frame["PFCustom"], 1e-6f);
        }

        [Test]
        public void BlankLinesInTheFormulaFileAreSkipped()
        {
            // The shipped formula file in the test folder is extended here and restored in
            // finally, so later tests see it unchanged.
            string file = Path.Combine(TestContext.CurrentContext.TestDirectory, "CustomCalculations.txt");
            string shipped = File.ReadAllText(file);
            File.WriteAllText(file, shipped + "\n\n");
            try
            {
                // The appended blank lines add no formula, so the count stays at the file's single
                // formula.
                Assert.AreEqual(1, Builder.BuildCustomizedCalculationsModel().Count);
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
        }

        [Test]
        public void ANewHeatNumberEndsTheHeatOnceTheFurnaceHasRun()
        {
            var eoh = new ExecEoh(false, false, false, false);
            Frame frame = _arrange.CloneFrame();
            frame["HeatNumber"] = 4711;
            // The first Execute records heat 4711.
            eoh.Execute(frame);
            DateTime start = DateTime.UtcNow;
            eoh.SetFurnaceStatus(true, start);
            // Two status reports 11 minutes apart, both on, show that the furnace has run.
            eoh.SetFurnaceStatus(true, start.AddMinutes(11));
            eoh.Execute(frame);
            // The same heat number does not end the heat.
            Assert.IsFalse(eoh.IsEohActive);

            frame["HeatNumber"] = 4712;
            eoh.Execute(frame);

            Assert.IsTrue(eoh.IsEohActive);
        }

        [Test]
        public void CostTableIsSentOncePerNewUpdateMarker()
        {
            var received = new List<Table>();
            var client = new Client();
            // Every message the client receives is deserialized as a Table.
            client.MessageArrived += message => received.Add((Table)FrameHandler.Unserialize(message));
            var subject = new MessageManager();
            subject.Attach(client);
            var cost = new ExecuteCostInformation(false);
            Frame frame = _arrange.CloneFrame();
            frame["CostInfoHeatNumber"] = 4711;
            frame["CostGas"] = 3.5f;
            frame["CostO2"] = 1.25f;
            try
            {
                // Markers 1, 1, 1, 2 give two sends: the first 1 and the change to 2. The repeated
                // 1s send nothing.
                foreach (int marker in new[] { 1, 1, 1, 2 })
                {
                    frame["CostInfoUpdateMade"] = marker;
                    frame["CostElectricity"] = 10f * marker;
                    cost.Execute(frame);
                }
            }
            finally
            {
                // Detached in finally, so the client does not stay attached after the test.
                subject.Detach();
            }

            Assert.AreEqual(2, received.Count);
            Table table = received[1];
            Assert.AreEqual("HeatCost", table.Name);
            Assert.AreEqual("DelayedCostInformation", table.Type);
            Assert.AreEqual(1, table.Count);
            Assert.AreEqual(4711, table[0]["CostInfoHeatNumber"]);
            // The second table carries 10 x 2 = 20 as the string "20", while gas and O2 keep their
            // float values.
            Assert.AreEqual("20", table[0]["CostElectricity"]);
            Assert.AreEqual(3.5f, table[0]["CostGas"]);
            Assert.AreEqual(1.25f, table[0]["CostO2"]);
        }
    }
}
