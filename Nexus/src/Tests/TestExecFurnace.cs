/*
 * NUnit tests drive ExecFurnace through one Execute call per case and check the derived tags it
 * writes back into a Frame. Each test builds a fresh frame with CreateFrame and turns a
 * MockTapRatiosTable into a Hashtable through TapRatioAdapter. It then constructs the executor
 * with the same leading arguments, fills the raw inputs and asserts on the outputs. The three
 * cases cover a loaded delta-delta tap, the same tap when idle, and a loaded tap switched to
 * wye-delta. A null output shows that Execute skipped that value for the current load state.
 */
using System;
using System.Collections;
using System.Data;
using NUnit.Framework;
using System.Windows.Forms;
using Nexus;
using System.Globalization;


namespace Nexus.Tests
{
    [TestFixture]
    public class TestExecFurnace
    {
        public TestExecFurnace()
        {	
        }

        /// <summary>
        /// Registers both the raw input tags and the derived output tags, so that Execute has a
        /// slot for every value it writes.
        /// </summary>
        private Frame CreateFrame()
        {
            Frame theFrame = new Frame();

            ArrayList theTags = new ArrayList();
            theTags.Add(new TagMetaData("Ia","","System.Single",null,1.0f, Transformation.None));
            theTags.Add(new TagMetaData("Ib","","System.Single",null,1.0f, Transformation.None));
            theTags.Add(new TagMetaData("Ic","","System.Single",null,1.0f, Transformation.None));
            theTags.Add(new TagMetaData("Vllab", "", "System.Single",null,1.0f, Transformation.None));
            theTags.Add(new TagMetaData("Vllbc", "", "System.Single", null, 1.0f, Transformation.None));
            theTags.Add(new TagMetaData("Vllca", "", "System.Single", null, 1.0f, Transformation.None));
            theTags.Add(new TagMetaData("kWtot", "", "System.Single", null, 1.0f, Transformation.None));
            // FurnaceTap is the only tag declared as System.Byte. The tests set it to the tap
            // number, and WyeDelta changes outputs by editing only the TapNumber=1 row, so it
            // selects the row used from the tap-ratio table.
            theTags.Add(new TagMetaData("FurnaceTap", "", "System.Byte", null, 1.0f, Transformation.None));
            theTags.Add(new TagMetaData("I1THD", "", "System.Single", null, 1.0f, Transformation.None));
            theTags.Add(new TagMetaData("I2THD", "", "System.Single", null, 1.0f, Transformation.None));
            theTags.Add(new TagMetaData("I3THD", "", "System.Single", null, 1.0f, Transformation.None));

            // The tags from here on are outputs that Execute fills, and the tests read them back
            // after the call.
            theTags.Add(new TagMetaData("SecIA", "", "System.Single", null, 1.0f, Transformation.None));
            theTags.Add(new TagMetaData("SecIB", "", "System.Single", null, 1.0f, Transformation.None));
            theTags.Add(new TagMetaData("SecIC", "", "System.Single", null, 1.0f, Transformation.None));
            theTags.Add(new TagMetaData("OffLoadPriV", "", "System.Single", null, 1.0f, Transformation.None));
            theTags.Add(new TagMetaData("OnLoadPriV", "", "System.Single", null, 1.0f, Transformation.None));
            theTags.Add(new TagMetaData("AvgSecI", "", "System.Single", null, 1.0f, Transformation.None));
            theTags.Add(new TagMetaData("AvgPriI", "", "System.Single", null, 1.0f, Transformation.None));
            theTags.Add(new TagMetaData("FoamySlag", "", "System.Single", null, 1.0f, Transformation.None));
            theTags.Add(new TagMetaData("PriITHD", "", "System.Single", null, 1.0f, Transformation.None));
            theTags.Add(new TagMetaData("RWI", "", "System.Single", null, 1.0f, Transformation.None));
            // Per-phase RWI outputs that ExecRWI now writes as well.
            foreach (string name in new[] { "RWIa", "RWIb", "RWIc", "RWIUnbalance", "RWIa_pct", "RWIb_pct", "RWIc_pct", "RWIAvg", "RWIMax", "RWIMin" })
                theTags.Add(new TagMetaData(name, "", "System.Single", null, 1.0f, Transformation.None));

            // Output tags start empty, which lets the tests use IsNull to check that a value was
            // left unwritten for the current load state.
            theFrame.Add(theTags);

            return theFrame;
        }


        [Test]
        public void DeltaDeltaOn()
        {
            // This is the only frame the executor sees: Execute reads the inputs from it and
            // writes the outputs into the same frame in place.
            Frame numeratorFrame = CreateFrame();

            MockTapRatiosTable tapRatios = new MockTapRatiosTable();
            // The executor receives the Hashtable, not the DataTable. Any change to the mock table
            // must therefore be made before this call, as WyeDelta does.
            Hashtable table = TapRatioAdapter.GetHashtable(tapRatios.Table);
            // The same constructor arguments appear in all three tests, so the differences between
            // the cases come only from the inputs and the tap table.
            ExecFurnace executor = new ExecFurnace(false, 2.0f, 100.0f, table);

            // VALUES

            numeratorFrame["FurnaceTap"] = 1;
            // With tap 1 in the mock table, the expected SecIA, SecIB and SecIC are ten times
            // these primary currents in delta-delta: 800 gives 8000.
            numeratorFrame["Ia"] = 800.0f;
            numeratorFrame["Ib"] = 1000.0f;
            numeratorFrame["Ic"] = 1200.0f;
            numeratorFrame["Vllab"] = 30000.0f;
            numeratorFrame["Vllbc"] = 33000.0f;
            numeratorFrame["Vllca"] = 36000.0f;
            // kWtot and the currents here are a hundred times the values in DeltaDeltaOff. With
            // these inputs Execute takes the loaded path, as the written OnLoadPriV shows.
            numeratorFrame["kWtot"] = 6750.0f;
            numeratorFrame["I1THD"] = 100.0f;
            numeratorFrame["I2THD"] = 800.0f;
            numeratorFrame["I3THD"] = 300.0f;

            // EXECUTION

            executor.Execute(numeratorFrame);

            // TEST

            Assert.AreEqual(8000.0f, numeratorFrame["SecIA"], "SecIA value is wrong");
            Assert.AreEqual(10000.0f, numeratorFrame["SecIB"], "SecIB value is wrong");
            Assert.AreEqual(12000.0f, numeratorFrame["SecIC"], "SecIC value is wrong");
            Assert.IsNull(numeratorFrame["OffLoadPriV"], "OffLoadPriV value is wrong");
            // Under load, the mean line voltage (30000 + 33000 + 36000) / 3 = 33000 goes to
            // OnLoadPriV, and OffLoadPriV stays null.
            Assert.AreEqual(33000.0f, numeratorFrame["OnLoadPriV"], "OnLoadPriV value is wrong");
            // (8000 + 10000 + 12000) / 3 = 10000, and the primary side gives (800 + 1000 + 1200) /
            // 3 = 1000.
            Assert.AreEqual(10000.0f, numeratorFrame["AvgSecI"], "AvgSecI value is wrong");
            Assert.AreEqual(1000.0f, numeratorFrame["AvgPriI"], "AvgPriI value is wrong");
            // FoamySlag comes out as 100 here and in WyeDelta, so for these inputs it does not
            // change with the winding flag.
            Assert.AreEqual(100.0f, numeratorFrame["FoamySlag"], "FoamySlag value is wrong");
            // The mean of the per-phase THD readings is (100 + 800 + 300) / 3 = 400.
            Assert.AreEqual(400.0f, numeratorFrame["PriITHD"], "PriITHD value is wrong");
            // This uses exact float equality, so a change in the order of float operations behind
            // RWI can break the assertion even if the result stays close.
            Assert.AreEqual(42025.0f, numeratorFrame["RWI"], "RWI value is wrong");
        }


        [Test]
        public void DeltaDeltaOff()
        {
            Frame numeratorFrame = CreateFrame();

            MockTapRatiosTable tapRatios = new MockTapRatiosTable();
            Hashtable table = TapRatioAdapter.GetHashtable(tapRatios.Table);
            ExecFurnace executor = new ExecFurnace(false, 2.0f, 100.0f, table);

            // VALUES

            numeratorFrame["FurnaceTap"] = 1;
            // The currents, kWtot and THD readings are the DeltaDeltaOn values divided by 100,
            // while the voltages stay the same, and Execute treats this as idle.
            numeratorFrame["Ia"] = 8.0f;
            numeratorFrame["Ib"] = 10.0f;
            numeratorFrame["Ic"] = 12.0f;
            numeratorFrame["Vllab"] = 30000.0f;
            numeratorFrame["Vllbc"] = 33000.0f;
            numeratorFrame["Vllca"] = 36000.0f;
            numeratorFrame["kWtot"] = 6.75f;
            numeratorFrame["I1THD"] = 1.0f;
            numeratorFrame["I2THD"] = 8.0f;
            numeratorFrame["I3THD"] = 3.0f;

            // EXECUTION

            executor.Execute(numeratorFrame);

            // TEST

            Assert.AreEqual(80.0f, numeratorFrame["SecIA"], "SecIA value is wrong");
            Assert.AreEqual(100.0f, numeratorFrame["SecIB"], "SecIB value is wrong");
            Assert.AreEqual(120.0f, numeratorFrame["SecIC"], "SecIC value is wrong");
            // When idle, the mean line voltage (30000 + 33000 + 36000) / 3 = 33000 goes to
            // OffLoadPriV, and OnLoadPriV is left null.
            Assert.AreEqual(33000.0f, numeratorFrame["OffLoadPriV"], "OffLoadPriV value is wrong");
            Assert.IsNull(numeratorFrame["OnLoadPriV"], "OnLoadPriV value is wrong");
            // AvgSecI, FoamySlag, PriITHD and RWI are only computed under load, but AvgPriI is
            // still written: (8 + 10 + 12) / 3 = 10.
            Assert.IsNull(numeratorFrame["AvgSecI"], "AvgSecI value is wrong");
            Assert.AreEqual(10.0f, numeratorFrame["AvgPriI"], "AvgPriI value is wrong");
            Assert.IsNull(numeratorFrame["FoamySlag"], "FoamySlag value is wrong");
            Assert.IsNull(numeratorFrame["PriITHD"], "PriITHD value is wrong");
            Assert.IsNull(numeratorFrame["RWI"], "RWI value is wrong");
        }


        [Test]
        public void WyeDelta()
        {
            Frame numeratorFrame = CreateFrame();

            MockTapRatiosTable tapRatios = new MockTapRatiosTable();
            // This flips tap 1 in the mock table to wye-delta before the hashtable is built, so
            // the executor receives the changed flag.
            tapRatios.Table.Select("TapNumber=1")[0]["WyeDelta"] = true;
            Hashtable table = TapRatioAdapter.GetHashtable(tapRatios.Table);
            ExecFurnace executor = new ExecFurnace(false, 2.0f, 100.0f, table);

            // VALUES

            numeratorFrame["FurnaceTap"] = 1;
            // The inputs are identical to DeltaDeltaOn, so every difference in the expected
            // outputs comes from the wye-delta flag.
            numeratorFrame["Ia"] = 800.0f;
            numeratorFrame["Ib"] = 1000.0f;
            numeratorFrame["Ic"] = 1200.0f;
            numeratorFrame["Vllab"] = 30000.0f;
            numeratorFrame["Vllbc"] = 33000.0f;
            numeratorFrame["Vllca"] = 36000.0f;
            numeratorFrame["kWtot"] = 6750.0f;
            numeratorFrame["I1THD"] = 100.0f;
            numeratorFrame["I2THD"] = 800.0f;
            numeratorFrame["I3THD"] = 300.0f;

            // EXECUTION

            executor.Execute(numeratorFrame);

            // TEST

            Assert.AreEqual(11888.369666751338, Convert.ToDouble(numeratorFrame["SecIA"], CultureInfo.InvariantCulture), 0.001, "SecIA value is wrong");
            Assert.AreEqual(10263.202878893768, Convert.ToDouble(numeratorFrame["SecIB"], CultureInfo.InvariantCulture), 0.001, "SecIB value is wrong");
            Assert.AreEqual(7831.560082980487, Convert.ToDouble(numeratorFrame["SecIC"], CultureInfo.InvariantCulture), 0.001, "SecIC value is wrong");
            Assert.IsNull(numeratorFrame["OffLoadPriV"], "OffLoadPriV value is wrong");
            Assert.AreEqual(33000.0f, Convert.ToDouble(numeratorFrame["OnLoadPriV"], CultureInfo.InvariantCulture), 0.001, "OnLoadPriV value is wrong");
            // AvgSecI is ten times AvgPriI (10132.456 against 1013.2456), not the mean of the
            // three SecI values, which is (11888.37 + 10263.20 + 7831.56) / 3 ≈ 9994.38.
            Assert.AreEqual(10132.456102380442, Convert.ToDouble(numeratorFrame["AvgSecI"], CultureInfo.InvariantCulture), 0.001, "AvgSecI value is wrong");
            // The average primary current is 1013.2 here rather than the plain mean of 1000, so
            // with wye-delta it is not the simple mean of Ia, Ib and Ic.
            Assert.AreEqual(1013.2456102380443, Convert.ToDouble(numeratorFrame["AvgPriI"], CultureInfo.InvariantCulture), 0.001, "AvgPriI value is wrong");
            // FoamySlag keeps a zero tolerance, so it must come out as exactly 100.
            Assert.AreEqual(100.0, Convert.ToDouble(numeratorFrame["FoamySlag"], CultureInfo.InvariantCulture), 0.0, "FoamySlag value is wrong");
            // The expected value is about 496.66, while DeltaDeltaOn gets the plain mean of 400
            // from the same readings, so under wye-delta PriITHD is not the simple mean of I1THD,
            // I2THD and I3THD.
            Assert.AreEqual(496.655480858378, Convert.ToDouble(numeratorFrame["PriITHD"], CultureInfo.InvariantCulture), 0.0001, "PriITHD value is wrong");
            // The tolerance is 0.01 instead of 0.001 because RWI is a larger number built from
            // several float results.
            Assert.AreEqual(41260.10254113615, Convert.ToDouble(numeratorFrame["RWI"], CultureInfo.InvariantCulture), 0.01, "RWI value is wrong");
        }
    }
}
