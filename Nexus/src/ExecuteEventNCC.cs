/*
 * Reports charging-state edges from an ExecNCCharge tracker. When all three Press readings are
 * present, each frame is classified from furnace current according to the furnace type and fed to
 * the tracker. The tracker's Active flag is compared with _lastNCC to emit NCCOn or NCCOff once
 * per change. Its per-phase times and counts are copied back into the frame on every call.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace Nexus
{
	public sealed class ExecuteEventNCC : ExecuteEvents
	{
		#region Member_Variables

		private ExecNCCharge _noneCCharge;

		/// <summary>
		/// Active value last reported, so each transition yields exactly one event.
		/// </summary>
		private bool _lastNCC;

		#endregion

		#region Construction_Methods

		public ExecuteEventNCC(DBWriterEventHandler dbWriterHandler,
			float pressureThreshold, bool systemIsAlert)
			: base(dbWriterHandler, systemIsAlert)
		{
			_noneCCharge = new ExecNCCharge(pressureThreshold);

			this.Reset();
		}
		#endregion

		#region Properties

		public override bool AutoReset
		{
			get { return false; }
		}
		public override bool ResetOnEOH
		{
			get { return true; }
		}

		#endregion

		#region Public_Methods

		/// <summary>
		/// Sets the reported state back to false and resets the tracker.
		/// </summary>
		public override void Reset()
		{
			_lastNCC = false;

			_noneCCharge.Reset();
		}

		public override string ProcessEvent(Frame frame)
		{
			string nxEvent = null;

			if (frame == null)
				throw new ArgumentNullException("frame");

			// With any pressure missing the tracker is not updated, but its previous Active state
			// is still compared and its totals are still written below.
			if(frame["Press1"]!=null && frame["Press2"]!=null && frame["Press3"]!=null)
			{
				bool ncc=false;

				// for non-DigitArc furnaces, nocc charging can be sensed with the current going into the
				// phase
				if (!DigitArcValidator.Instance.IsDigitArc)
				{
					ncc = (Convert.ToSingle(frame["AvgPriI"], CultureInfo.InvariantCulture) > 100.0);
                }
				else
				{
					// on DigitArc PX1000 and EF700, use the furnace zero sequence current to determine
					// NCC since this system has dedicated ground wire.
					if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1)
						ncc = (Convert.ToInt32(frame["FurnaceZeroCurrent"], CultureInfo.InvariantCulture) == 0);
					else
						ncc = (Convert.ToSingle(frame["AvgPriI"], CultureInfo.InvariantCulture) > 5.0);
				}

				_noneCCharge.Process(ncc, frame);
			}
			if(_noneCCharge.Active != _lastNCC && _noneCCharge.Active == true)
			{
				nxEvent = "NCCOn";
				_lastNCC = true;
			}
			else if (_noneCCharge.Active != _lastNCC && _noneCCharge.Active == false)
			{
				nxEvent = "NCCOff";
				_lastNCC = false;
			}

			// Written even on frames skipped above, so these fields are present in every processed
			// frame.
			frame["NCCTimeA"] = _noneCCharge.NCCTimeA;
			frame["NCCTimeB"] = _noneCCharge.NCCTimeB;
			frame["NCCTimeC"] = _noneCCharge.NCCTimeC;

			frame["NCCCntA"] = _noneCCharge.NCCCountA;
			frame["NCCCntB"] = _noneCCharge.NCCCountB;
			frame["NCCCntC"] = _noneCCharge.NCCCountC;

			return nxEvent;
		}

		#endregion

		#region Private_Methods
		#endregion

	}
}
