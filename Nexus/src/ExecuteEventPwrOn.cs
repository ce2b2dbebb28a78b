/*
 * Reports main power turning on or off from furnace current. Each frame is classified as powered
 * or not, with the source depending on the furnace type. An event is returned only when that state
 * differs from the last one reported. Reset does nothing and ResetOnEOH is false, so the last
 * state carries across resets.
 */
using System;
using System.Globalization;


namespace Nexus
{
	public sealed class ExecuteEventPwrOn : ExecuteEvents
	{
		#region Member_Variables
		private int currPower;

		/// <summary>
		/// Starts at 0, so the first powered frame reports PwrOn and the first unpowered frame
		/// reports nothing.
		/// </summary>
		private int _lastPower;
		#endregion


		#region Construction_Methods
		public ExecuteEventPwrOn(DBWriterEventHandler dbWriterHandler, bool systemIsAlert)
			: base(dbWriterHandler, systemIsAlert)
		{
			currPower = 0;

			_lastPower = 0;

			this.Reset();
		}
		#endregion

		#region Public_Methods
		public override void Reset()
		{
		}

		public override bool AutoReset
		{
			get { return false; }
		}
		public override bool ResetOnEOH
		{
			get { return false; }
		}

		public override string ProcessEvent(Frame frame)
		{
			if (frame == null)
				throw new ArgumentNullException("frame");

			string nxEvent = null;

            //
            // PX furnaces have a dedicated ground, so their main power
            // indication is derived from FurnaceZeroCurrent.
            //
            if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1) 
            {
                // A FurnaceZeroCurrent value of zero counts as powered; any other value counts as
                // off.
                if (Convert.ToInt32(frame["FurnaceZeroCurrent"], CultureInfo.InvariantCulture) == 0)
                    currPower = 1;
                else
                    currPower = 0;
            }
            else 
            {
                // not PX1000 or EF700 furnace
                float lastAvgPrimaryCurrent = Convert.ToSingle(frame["AvgPriI"], CultureInfo.InvariantCulture);

			    // AvgPriI is read for both non-PX branches. Non-DigitArc furnaces need more than
			    // 100 to count as powered and DigitArc furnaces more than 5, so exactly 100 or 5
			    // reads as off.
			    if (!DigitArcValidator.Instance.IsDigitArc) 
                {
				    if (lastAvgPrimaryCurrent > 100)
					    currPower = 1;
                    else
                        currPower = 0;
			    } 
                else // DigitArc
                {
				    if (lastAvgPrimaryCurrent > 5)
				    {
					    currPower = 1;
				    }
				    else 
                    {
					    currPower = 0;
				    }
			    }

            }

			if (currPower != _lastPower && currPower == 1)
            {
                nxEvent = "PwrOn";
                _lastPower = currPower;
            }
            else if (currPower != _lastPower && currPower == 0)
            {
                nxEvent = "PwrOff";
                _lastPower = currPower;
            }

            return nxEvent;
		}

		#endregion

		#region Private_Methods
		#endregion
	}
}
