/*
 * Derives overload metrics for a three-phase supply on each frame and stores them back into that
 * frame. The tap number selects a TapPair, and its nominal current, raised by the configured
 * percentage, becomes the limit of one shared ExecOCurrent. Phase currents, average current and
 * reactive power then go through that object's three Process calls. Its accumulated times, counts
 * and levels are copied into frame keys, together with derived effect, clear-time and combined
 * values. ProcessEvent picks the AC or DC path from a flag fixed at construction.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace Nexus
{
	/// <summary>
	/// Uses the same ExecOCurrent machinery as the overcurrent detector in overload mode, but never
	/// returns an event; it only writes overload metrics into the frame.
	/// </summary>
	public sealed class ExecuteEventOverload : ExecuteEvents
	{
		#region Member_Variables

		/// <summary>
		/// Maps each tap number to its TapPair and is read on every frame for the active tap's
		/// nominal current.
		/// </summary>
		private Hashtable _tapPair;
		/// <summary>
		/// Holds every per-phase overload accumulator; both paths read its properties only after
		/// all three Process calls for the frame.
		/// </summary>
		private ExecOCurrent _overCurrent;
		/// <summary>
		/// Percentage above nominal current that sets the overcurrent limit.
		/// </summary>
		private float _overCurrentPercent;
		private bool _lastOvercurrent;
		/// <summary>
		/// Chooses the path in ProcessEvent and is also passed into each ExecOCurrent call.
		/// </summary>
		private bool _isDC;

		#endregion

		#region Construction_Methods

		public ExecuteEventOverload(DBWriterEventHandler dbWriterHandler, float overCurrentPercent,
			int overCurrentTime, Hashtable tapPairs, bool isDC, float dcCaveInHighCurrent,
			float dcCaveInHighMVAR, bool systemIsAlert)
			: base(dbWriterHandler, systemIsAlert)
		{
			_overCurrentPercent = overCurrentPercent;

			// overCurrentTime, isDC and the DC cave-in limits go straight to ExecOCurrent; this
			// class uses none of them except isDC.
			_overCurrent = new ExecOCurrent(overCurrentTime,isDC, dcCaveInHighCurrent, dcCaveInHighMVAR);

			_tapPair = tapPairs;

			_lastOvercurrent = false;

			_isDC = isDC;

			// Runs after _overCurrent exists, because Reset calls into it.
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
			// Only the ExecOCurrent accumulators are cleared; _lastOvercurrent and the tap table
			// keep their values.
			_overCurrent.Reset();
		}

		public override string ProcessEvent(Frame frame)
		{
			// Both paths check for a null frame themselves, so either one throws
			// ArgumentNullException.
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

			// Convert.ToByte throws for values outside 0 to 255, and because this call sits
			// outside the try, that error reaches the caller.
			int tap = Convert.ToByte(
				frame["FurnaceTap"], CultureInfo.InvariantCulture);

			TapPair tp;

			try
			{
				// Any failure here other than a thread interruption falls back to a default
				// TapPair with a critical diagnostic, so the frame is still processed.
				tp = (TapPair)_tapPair[tap];
			}
			catch(System.Threading.ThreadInterruptedException)
			{
				// Rethrown so that an interruption is not swallowed by the general catch below.
				throw;
			}
			catch(Exception)
			{
				tp = new TapPair();

				Diagnostic.Send(new DiagnosticMsg(MsgType.Critical,
					string.Format(CultureInfo.InvariantCulture,
					"Tap Ratio not configured for tap: {0}", tap), null));
			}

			// The limit is recomputed on every frame, so a tap change takes effect at once.
			// Example: nominal 40000 and 10 percent give 44000.
			_overCurrent.SetOverCurrent(tp.NominalCurrent * (1 + _overCurrentPercent/100));

			float pwrIA = Convert.ToSingle(
				frame["SecIA"], CultureInfo.InvariantCulture);
			float pwrIB = Convert.ToSingle(
				frame["SecIB"], CultureInfo.InvariantCulture);
			float pwrIC = Convert.ToSingle(
				frame["SecIC"], CultureInfo.InvariantCulture);

			// Converts kVAR to MVAR, for example 25000 becomes 25.
			float pwrMVAR = Convert.ToSingle(frame["kVARtot"],
				CultureInfo.InvariantCulture) / 1000.0f; //avg MVAR

			// Only Process receives the averaged current; the level and max-capacity calls get the
			// three phase currents.
			float pwrIAvg = Convert.ToSingle(
				frame["AvgSecI"], CultureInfo.InvariantCulture);

			// Process must run before the level and max-capacity calls so that all three see the
			// same frame, and the values read below come after all three updates.
			_overCurrent.Process(pwrIAvg, pwrIA, pwrIB, pwrIC, frame.UtcDateTime,
				_isDC, pwrMVAR, 1);

			_overCurrent.Process_OverloadLevel(pwrIA,pwrIB,pwrIC,frame.UtcDateTime,_isDC,pwrMVAR);

			_overCurrent.Process_MaxCapacityOverload(pwrIA, pwrIB, pwrIC, frame.UtcDateTime,
				_isDC, pwrMVAR);

            if (_isDC)
            {
                pwrIA = Convert.ToSingle(frame["AvgSecI"], CultureInfo.InvariantCulture);
            }

			// _lastOvercurrent is tracked, but no event string is set, so this method always
			// returns null.
			if (_overCurrent.Active != _lastOvercurrent && _overCurrent.Active == true)
			{
				_lastOvercurrent = true;
			}
			else if (_overCurrent.Active != _lastOvercurrent && _overCurrent.Active == false)
			{
				_lastOvercurrent = false;
			}

			// These values are written on every frame, so later stages see the running totals even
			// though no event is raised.
			frame["OverloadTimeA"] = _overCurrent.OCTimeA;
			frame["OverloadTimeB"] = _overCurrent.OCTimeB;
			frame["OverloadTimeC"] = _overCurrent.OCTimeC;

			// The counters are cast to float before they are stored in the frame.
			frame["OverloadCntA"] = (float)_overCurrent.OCCounterA;
			frame["OverloadCntB"] = (float)_overCurrent.OCCounterB;
			frame["OverloadCntC"] = (float)_overCurrent.OCCounterC;

			frame["OverloadLevelA"] = _overCurrent.OverloadLevelA;
			frame["OverloadLevelB"] = _overCurrent.OverloadLevelB;
			frame["OverloadLevelC"] = _overCurrent.OverloadLevelC;

			frame["MaxCapOverloadLevelA"] = _overCurrent.MaxCapOverloadLevelA;
			frame["MaxCapOverloadLevelB"] = _overCurrent.MaxCapOverloadLevelB;
			frame["MaxCapOverloadLevelC"] = _overCurrent.MaxCapOverloadLevelC;

			frame["AvgOverloadA"] = _overCurrent.AverageOverloadA;
			frame["AvgOverloadB"] = _overCurrent.AverageOverloadB;
			frame["AvgOverloadC"] = _overCurrent.AverageOverloadC;

			// Square root of the overload level per minute of overload time. Example: level 8 over
			// OCTime 120 gives sqrt(8 / 2) = 2. Zero time writes 0.
			frame["OverloadEffectA"] = _overCurrent.OCTimeA == 0.0f ? 0 : Math.Sqrt(_overCurrent.OverloadLevelA / (_overCurrent.OCTimeA / 60.0f));
			frame["OverloadEffectB"] = _overCurrent.OCTimeB == 0.0f ? 0 : Math.Sqrt(_overCurrent.OverloadLevelB / (_overCurrent.OCTimeB / 60.0f));
			frame["OverloadEffectC"] = _overCurrent.OCTimeC == 0.0f ? 0 : Math.Sqrt(_overCurrent.OverloadLevelC / (_overCurrent.OCTimeC / 60.0f));

			// Average time per overload occurrence, as OCTime × 60 / count, with 0 when there are
			// no occurrences.
			frame["TimeToClearOLA"] = (_overCurrent.OCCounterA == 0)? 0 : (_overCurrent.OCTimeA * 60) / _overCurrent.OCCounterA;
			frame["TimeToClearOLB"] = (_overCurrent.OCCounterB == 0)? 0 : (_overCurrent.OCTimeB * 60) / _overCurrent.OCCounterB;
			frame["TimeToClearOLC"] = (_overCurrent.OCCounterC == 0) ? 0 : (_overCurrent.OCTimeC * 60) / _overCurrent.OCCounterC;

            // Averages only over phases with nonzero overload time. Example: only A active, with
            // level 30 and time 2, gives sqrt(15 × 60 / 1) = 30.
            float pctipuAAvg = 0;
            float pctipuBAvg = 0;
            float pctipuCAvg = 0;
            int ilimit = 0;
            if (_overCurrent.OCTimeA != 0)
            {
                // Each ratio is computed only when its phase has overload time, so none of them
                // divides by zero.
                pctipuAAvg = _overCurrent.MaxCapOverloadLevelA / _overCurrent.OCTimeA;
                ilimit++;
            }
            if (_overCurrent.OCTimeB != 0)
            {
                pctipuBAvg = _overCurrent.MaxCapOverloadLevelB / _overCurrent.OCTimeB;
                ilimit++;
            }
            if (_overCurrent.OCTimeC != 0)
            {
                pctipuCAvg = _overCurrent.MaxCapOverloadLevelC / _overCurrent.OCTimeC;
                ilimit++;
            }
            // When no phase has overload time, 0 is written to avoid dividing by a zero phase
            // count.
            if (ilimit > 0)
            {
                // Example with two phases active, each with ratio 15: sqrt(30 × 30) = 30.
                frame["PCTIpuMaxTotal"] = (float)Math.Sqrt((pctipuAAvg + pctipuBAvg + pctipuCAvg) * (60.0 / (float)ilimit));
            }
            else
            {
                frame["PCTIpuMaxTotal"] = (float)0.0;
            }

			return nxEvent;
		}

		/// <summary>
		/// Mirrors ProcessEventAC step for step and writes the same frame keys, so a change to the
		/// outputs of one path normally needs the same change here.
		/// </summary>
		private string ProcessEventDC(Frame frame)
		{
			if (frame == null)
				throw new ArgumentNullException("frame");

			string nxEvent = null;

			// Same byte conversion as the AC path; an out-of-range tap throws here before the
			// lookup.
			int tap = Convert.ToByte(
				frame["FurnaceTap"], CultureInfo.InvariantCulture);

			TapPair tp;

			try
			{
				// A failed lookup gets the same fallback and diagnostic as in the AC path.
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

			// Limit is nominal × (1 + percent/100), rebuilt from the current tap on every frame.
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

			// Same ordering as the AC path; MVAR is passed as raw kVARtot here.
			_overCurrent.Process(pwrIAvg, pwrIA, pwrIB, pwrIC, frame.UtcDateTime, _isDC, pwrMVAR,1);

			_overCurrent.Process_OverloadLevel(pwrIA, pwrIB, pwrIC, frame.UtcDateTime, _isDC, pwrMVAR);

			_overCurrent.Process_MaxCapacityOverload(pwrIA, pwrIB, pwrIC, frame.UtcDateTime, _isDC, pwrMVAR);

			// Only mirrors ExecOCurrent.Active; no event text comes from the change.
			if (_overCurrent.Active != _lastOvercurrent && _overCurrent.Active == true)
			{
				_lastOvercurrent = true;
			}
			else if (_overCurrent.Active != _lastOvercurrent && _overCurrent.Active == false)
			{
				_lastOvercurrent = false;
			}

			// Copied after all three Process calls so every key reflects this frame.
			frame["OverloadTimeA"] = _overCurrent.OCTimeA;
			frame["OverloadTimeB"] = _overCurrent.OCTimeB;
			frame["OverloadTimeC"] = _overCurrent.OCTimeC;

			frame["OverloadCntA"] = (float)_overCurrent.OCCounterA;
			frame["OverloadCntB"] = (float)_overCurrent.OCCounterB;
			frame["OverloadCntC"] = (float)_overCurrent.OCCounterC;

			frame["OverloadLevelA"] = _overCurrent.OverloadLevelA;
			frame["OverloadLevelB"] = _overCurrent.OverloadLevelB;
			frame["OverloadLevelC"] = _overCurrent.OverloadLevelC;

			frame["MaxCapOverloadLevelA"] = _overCurrent.MaxCapOverloadLevelA;
			frame["MaxCapOverloadLevelB"] = _overCurrent.MaxCapOverloadLevelB;
			frame["MaxCapOverloadLevelC"] = _overCurrent.MaxCapOverloadLevelC;

			frame["AvgOverloadA"] = _overCurrent.AverageOverloadA;
			frame["AvgOverloadB"] = _overCurrent.AverageOverloadB;
			frame["AvgOverloadC"] = _overCurrent.AverageOverloadC;

			// A phase with zero overload time writes 0 instead of dividing by zero.
			frame["OverloadEffectA"] = _overCurrent.OCTimeA == 0.0f ? 0 : Math.Sqrt(_overCurrent.OverloadLevelA / (_overCurrent.OCTimeA / 60.0f));
			frame["OverloadEffectB"] = _overCurrent.OCTimeB == 0.0f ? 0 : Math.Sqrt(_overCurrent.OverloadLevelB / (_overCurrent.OCTimeB / 60.0f));
			frame["OverloadEffectC"] = _overCurrent.OCTimeC == 0.0f ? 0 : Math.Sqrt(_overCurrent.OverloadLevelC / (_overCurrent.OCTimeC / 60.0f));

			// With time 6 and 3 occurrences this gives 6 × 60 / 3 = 120.
			frame["TimeToClearOLA"] = (_overCurrent.OCCounterA == 0)? 0 : (_overCurrent.OCTimeA * 60) / _overCurrent.OCCounterA;
			frame["TimeToClearOLB"] = (_overCurrent.OCCounterB == 0)? 0 : (_overCurrent.OCTimeB * 60) / _overCurrent.OCCounterB;
			frame["TimeToClearOLC"] = (_overCurrent.OCCounterC == 0) ? 0 : (_overCurrent.OCTimeC * 60) / _overCurrent.OCCounterC;

            float pctipuAAvg = 0;
            float pctipuBAvg = 0;
            float pctipuCAvg = 0;
            int ilimit = 0;
            if (_overCurrent.OCTimeA != 0)
            {
                pctipuAAvg = _overCurrent.MaxCapOverloadLevelA / _overCurrent.OCTimeA;
                ilimit++;
            }
            if (_overCurrent.OCTimeB != 0)
            {
                pctipuBAvg = _overCurrent.MaxCapOverloadLevelB / _overCurrent.OCTimeB;
                ilimit++;
            }
            if (_overCurrent.OCTimeC != 0)
            {
                pctipuCAvg = _overCurrent.MaxCapOverloadLevelC / _overCurrent.OCTimeC;
                ilimit++;
            }
            // ilimit counts only the phases with nonzero time, so the factor 60/ilimit averages
            // over those phases alone.
            if (ilimit > 0)
            {
                frame["PCTIpuMaxTotal"] = (float)Math.Sqrt((pctipuAAvg + pctipuBAvg + pctipuCAvg) * (60.0 / (float)ilimit));
            }
            else
            {
                frame["PCTIpuMaxTotal"] = (float)0.0;
            }

			// Always null; this detector only adds values to the frame.
			return nxEvent;
		}

		#endregion

		#region Private_Methods
		#endregion

	}
}
