using System;
using System.Collections;
using NUnit.Framework;


namespace Nexus.Tests
{
    /// <summary>
    /// Unit tests for the RWI calculation of the furnace.
    /// </summary>
    [TestFixture]
    public class TestExecRWI
    {
        public TestExecRWI()
        {
        }

        #region Private helper methods

        /// <summary>
        /// Builds a frame holding the three tags the RWI calculation reads and writes, all starting
        /// as null.
        /// </summary>
        private Frame CreateFrame()
        {
            Frame frm = new Frame();
            ArrayList tags = new ArrayList();
            tags.Add(new TagMetaData("RWI", "", "System.Single", null, 1f, Transformation.None, null));
            tags.Add(new TagMetaData("kWtot", "", "System.Single", null, 1f, Transformation.None, null));
			tags.Add(new TagMetaData("AvgSecI", "", "System.Single", null, 1f, Transformation.None, null));
            // Per-phase inputs and outputs ExecRWI now also reads and writes; left null, they leave RWI unchanged.
            foreach (string name in new[] { "Ia", "Ib", "Ic", "Vllab", "Vllbc", "Vllca", "SecIA", "SecIB", "SecIC",
                "RWIa", "RWIb", "RWIc", "RWIUnbalance", "RWIa_pct", "RWIb_pct", "RWIc_pct", "RWIAvg", "RWIMax", "RWIMin" })
                tags.Add(new TagMetaData(name, "", "System.Single", null, 1f, Transformation.None, null));
            frm.Add(tags);

            frm["RWI"] = null;
            frm["kWtot"] = null;
            frm["AvgSecI"] = null;

            return frm;
        } 

        #endregion

        #region Tests

        /// <summary>
        /// RWI stays empty while the furnace is off and is calculated once it is on
        /// </summary>
        [Test]
        public void Test1()
        {
			Frame frm = this.CreateFrame();
            ExecRWI rwi = new ExecRWI(2, 90, false, false);

			// With the furnace off, Execute must leave RWI null even though power and current are
			// present.
			rwi.SetFurnaceState(false);
            frm["RWI"] = null;
            frm["kWtot"] = 80000f;
			frm["AvgSecI"] = 50000f;
			rwi.Execute(frm);
 
			Assert.IsNull(frm["RWI"]);

			// Turning the furnace on with the same frame and inputs has to produce a value. This
			// shows the empty result came from the furnace state alone.
			rwi.SetFurnaceState(true);
			rwi.Execute(frm);
        
            // Exact float comparison, so any change to the formula or to the constructor arguments
            // means updating this value.
            Assert.AreEqual(1159122.0f, frm["RWI"]);
        }

		/// <summary>
		/// RWI stays empty while the furnace is off and is calculated once it is on
		/// </summary>
		[Test]
		public void Test2()
		{
			Frame frm = this.CreateFrame();
			ExecRWI rwi = new ExecRWI(3.6f, 50, false, false);

			rwi.SetFurnaceState(false);
			frm["RWI"] = null;
			frm["kWtot"] = 50000f;
			frm["AvgSecI"] = 25000f;
			rwi.Execute(frm);

			Assert.IsNull(frm["RWI"]);

			rwi.SetFurnaceState(true);
			rwi.Execute(frm);

			// Different constructor arguments and inputs give an independent second expected
			// value, checked the same exact way.
			// 3325444.75f exactly; the old literal 3325445.0f was this float's default 7-digit display.
			Assert.AreEqual(3325444.75f, frm["RWI"]);
		}

		
		#endregion
    }
}
