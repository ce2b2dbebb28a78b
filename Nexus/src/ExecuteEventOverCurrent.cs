/*
 * Reports over-current edges using an ExecOCurrent tracker. For each frame, the furnace tap
 * selects a TapPair from the configured table, and its nominal current raised by the configured
 * percentage becomes the tracker's limit. The three phase currents, their average, reactive power
 * and frame time are then passed to the tracker. ProcessEvent picks the AC or DC path on each call
 * from the isDC flag set at construction. Either path emits OCOn or OCOff when Active differs from
 * the last reported state, and writes per-phase times, counts and time-to-clear values into the
 * frame.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Nexus
{
	public sealed class ExecuteEventOverCurrent : ExecuteEvents
	{
		#region Member_Variables

		/// <summary>
		/// Maps tap number to TapPair; lookups use a boxed int key, so entries must be keyed by int
		/// to match.
		/// </summary>
		private Hashtable _tapPair;
		private ExecOCurrent _overCurrent;
		private float _overCurrentPercent;
		/// <summary>
		/// Reset does not clear this, so edge detection carries across resets.
		/// </summary>
		private bool _lastOvercurrent;
		private bool _isDC;

		#endregion

		#region Construction_Methods

		public ExecuteEventOverCurrent(DBWriterEventHandler dbWriterHandler, float overCurrentPercent,
			int overCurrentTime, Hashtable tapPairs, bool isDC, float dcCaveInHighCurrent,
			float dcCaveInHighMVAR, bool systemIsAlert)
			: base(dbWriterHandler, systemIsAlert)
		{
			_overCurrentPercent = overCurrentPercent;

			_overCurrent = new ExecOCurrent(overCurrentTime,isDC, dcCaveInHighCurrent, dcCaveInHighMVAR);

			_tapPair = tapPairs;

			_lastOvercurrent = false;

			_isDC = isDC;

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

		public override void Reset()
		{
			_overCurrent.Reset();
		}

		public override string ProcessEvent(Frame frame)
		{
			if (!_isDC)
				return ProcessEventAC(frame);
			else
				return ProcessEventDC(frame);
		}

		private string ProcessEventAC(Frame frame)
		{
			if (frame == null)
				throw new ArgumentNullException("frame");

			string nxEvent = null;

			// Convert.ToByte limits the tap to 0 to 255; a value outside that range throws before
			// the lookup.
			int tap = Convert.ToByte(
				frame["FurnaceTap"], CultureInfo.InvariantCulture);

			TapPair tp;

			// Any failure of the lookup or cast other than a thread interrupt falls back to a new
			// TapPair and a critical diagnostic, so processing continues. Interrupts are rethrown
			// so the thread can still be stopped.
			try
			{
				tp = (TapPair)_tapPair[tap];
			}
			catch(System.Threading.ThreadInterruptedException)
			{
				throw;
			}
			catch(Exception)
			{
				tp = new TapPair();

				Diagnostic.Send(new DiagnosticMsg(MsgType.Critical,
					string.Format(CultureInfo.InvariantCulture,
					"Tap Ratio not configured for tap: {0}", tap), null));
			}

			// The limit is recalculated on each frame because the tap can change; for example,
			// nominal 40000 with 10 percent gives 40000 * 1.1 = 44000.
			_overCurrent.SetOverCurrent(tp.NominalCurrent * (1 + _overCurrentPercent/100));

			float pwrIA = Convert.ToSingle(
				frame["SecIA"], CultureInfo.InvariantCulture);
			float pwrIB = Convert.ToSingle(
				frame["SecIB"], CultureInfo.InvariantCulture);
			float pwrIC = Convert.ToSingle(
				frame["SecIC"], CultureInfo.InvariantCulture);
			float pwrIAvg = Convert.ToSingle(
				frame["AvgSecI"], CultureInfo.InvariantCulture);
			// On this path kVARtot is divided by 1000 before being passed as MVAR.
			float pwrMVAR = Convert.ToSingle(frame["kVARtot"], CultureInfo.InvariantCulture) / 1000.0f; //avg MVAR

			_overCurrent.Process(pwrIAvg, pwrIA, pwrIB, pwrIC, frame.UtcDateTime, _isDC, pwrMVAR, 0);

            if (_isDC)
            {
                pwrIA = Convert.ToSingle(frame["AvgSecI"], CultureInfo.InvariantCulture);
            }
				

			// An edge is reported only when Active differs from _lastOvercurrent; steady states
			// return null.
			if (_overCurrent.Active != _lastOvercurrent && _overCurrent.Active == true)
			{
				nxEvent = "OCOn";
				_lastOvercurrent = true;
			}
			else if (_overCurrent.Active != _lastOvercurrent && _overCurrent.Active == false)
			{
				nxEvent = "OCOff";
				_lastOvercurrent = false;
			}

			frame["OverCurrTimeA"] = _overCurrent.OCTimeA;
			frame["OverCurrTimeB"] = _overCurrent.OCTimeB;
			frame["OverCurrTimeC"] = _overCurrent.OCTimeC;

			frame["OverCurrCntA"] = (float)_overCurrent.OCCounterA;
			frame["OverCurrCntB"] = (float)_overCurrent.OCCounterB;
			frame["OverCurrCntC"] = (float)_overCurrent.OCCounterC;
            // Phases with a zero count report 0 instead of dividing by zero. Otherwise the time is
            // multiplied by 60 and divided by the count; for example, time 3 with count 4 gives
            // 45.
            frame["TimeToClearCaveInA"] = (_overCurrent.OCCounterA == 0) ? 0 : (_overCurrent.OCTimeA * 60) / _overCurrent.OCCounterA;
            frame["TimeToClearCaveInB"] = (_overCurrent.OCCounterB == 0) ? 0 : (_overCurrent.OCTimeB * 60) / _overCurrent.OCCounterB;
            frame["TimeToClearCaveInC"] = (_overCurrent.OCCounterC == 0) ? 0 : (_overCurrent.OCTimeC * 60) / _overCurrent.OCCounterC;
			
			return nxEvent;
		}

		/// <summary>
		/// Follows the same steps as ProcessEventAC, except that kVARtot is passed to the tracker
		/// as read, without the division by 1000.
		/// </summary>
		private string ProcessEventDC(Frame frame)
		{
			if (frame == null)
				throw new ArgumentNullException("frame");

			string nxEvent = null;

			int tap = Convert.ToByte(
				frame["FurnaceTap"], CultureInfo.InvariantCulture);

			TapPair tp;

			try
			{
				tp = (TapPair)_tapPair[tap];
			}
			catch(System.Threading.ThreadInterruptedException)
			{
				throw;
			}
			catch(Exception)
			{
				tp = new TapPair();

				Diagnostic.Send(new DiagnosticMsg(MsgType.Critical,
					string.Format(CultureInfo.InvariantCulture,
					"Tap Ratio not configured for tap: {0}", tap), null));
			}

			_overCurrent.SetOverCurrent(tp.NominalCurrent * (1 + _overCurrentPercent/100));

			float pwrIA = Convert.ToSingle(
				frame["SecIA"], CultureInfo.InvariantCulture);
			float pwrIB = Convert.ToSingle(
				frame["SecIB"], CultureInfo.InvariantCulture);
			float pwrIC = Convert.ToSingle(
				frame["SecIC"], CultureInfo.InvariantCulture);
			float pwrIAvg = Convert.ToSingle(
				frame["AvgSecI"], CultureInfo.InvariantCulture);

			float pwrMVAR = Convert.ToSingle(frame["kVARtot"], CultureInfo.InvariantCulture);

			_overCurrent.Process(pwrIAvg, pwrIA, pwrIB, pwrIC, frame.UtcDateTime, _isDC, pwrMVAR, 0);

			if (_overCurrent.Active != _lastOvercurrent && _overCurrent.Active == true)
			{
				nxEvent = "OCOn";
				_lastOvercurrent = true;
			}
			else if (_overCurrent.Active != _lastOvercurrent && _overCurrent.Active == false)
			{
				nxEvent = "OCOff";
				_lastOvercurrent = false;
			}

			frame["OverCurrTimeA"] = _overCurrent.OCTimeA;
			frame["OverCurrTimeB"] = _overCurrent.OCTimeB;
			frame["OverCurrTimeC"] = _overCurrent.OCTimeC;

			frame["OverCurrCntA"] = (float)_overCurrent.OCCounterA;
			frame["OverCurrCntB"] = (float)_overCurrent.OCCounterB;
			frame["OverCurrCntC"] = (float)_overCurrent.OCCounterC;
            frame["TimeToClearCaveInA"] = (_overCurrent.OCCounterA == 0) ? 0 : (_overCurrent.OCTimeA * 60) / _overCurrent.OCCounterA;
            frame["TimeToClearCaveInB"] = (_overCurrent.OCCounterB == 0) ? 0 : (_overCurrent.OCTimeB * 60) / _overCurrent.OCCounterB;
            frame["TimeToClearCaveInC"] = (_overCurrent.OCCounterC == 0) ? 0 : (_overCurrent.OCTimeC * 60) / _overCurrent.OCCounterC;
			
			return nxEvent;
		}

		#endregion

		#region Private_Methods
		#endregion

	}
}
