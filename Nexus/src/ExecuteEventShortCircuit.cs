/*
 * Tracks short-circuit (overcurrent) episodes per phase and writes their accumulated times, counts
 * and average clearing times back into each frame. One ExecOCurrent tracker, built in the
 * constructor, keeps its totals across frames until Reset. ProcessEvent picks the AC or DC path by
 * the DC flag. Each path looks up the nominal current for the frame's furnace tap, sets the
 * tracker's threshold from it, feeds the tracker the secondary currents, and copies its results
 * into the frame. Both paths return null, so the base Execute never writes an event row for this
 * class.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Threading;

namespace Nexus
{
    public sealed class ExecuteEventShortCircuit : ExecuteEvents
    {
        /// <summary>
        /// overCurrentTime and the DC cave-in limits go only to the tracker, while
        /// overCurrentPercent is kept so the threshold can be rebuilt on every frame from whatever
        /// tap that frame reports.
        /// </summary>
        public ExecuteEventShortCircuit(DBWriterEventHandler dbWriterHandler, float overCurrentPercent, int overCurrentTime, Hashtable tapPairs, bool isDC, float dcCaveInHighCurrent, float dcCaveInHighMVAR, bool systemIsAlert)
            : base(dbWriterHandler, systemIsAlert)
        {
            _overCurrentPercent = overCurrentPercent;
            _overCurrent = new ExecOCurrent(overCurrentTime, isDC, dcCaveInHighCurrent, dcCaveInHighMVAR);
            _tapPair = tapPairs;
            _lastOvercurrent = false;
            _isDC = isDC;
            // Must come after the tracker is created, because Reset dereferences _overCurrent.
            Reset();
        }
        public override bool AutoReset
        {
            get
            {
                // False, so the base Execute never resets the tracker after an event and its times
                // and counters keep accumulating.
                return false;
            }
        }
        public override bool ResetOnEOH
        {
            get
            {
                return true;
            }
        }
        public override void Reset()
        {
            _overCurrent.Reset();
        }
        public override string ProcessEvent(Frame frame)
        {
            // AC and DC differ in which current drives the tracker and in kVARtot scaling.
            if (_isDC) return ProcessEventDC(frame);
            return ProcessEventAC(frame);
        }
        private string ProcessEventAC(Frame frame)
        {
            if (frame == null) throw new ArgumentNullException("frame");
            string result = null;

            // Convert.ToByte throws OverflowException for tap values outside 0–255. The widened
            // int is boxed as the Hashtable key, so a table keyed by another numeric type would
            // not match it.
            int furnaceTap = Convert.ToByte(frame["FurnaceTap"], CultureInfo.InvariantCulture);
            TapPair tap;
            try
            {
                tap = (TapPair)_tapPair[furnaceTap];
            }
            catch (ThreadInterruptedException)
            {
                // Rethrown so that an interrupt meant to stop the thread is not absorbed by the
                // general catch below.
                throw;
            }
            catch (Exception)
            {
                // A tap missing from the table falls back to a default TapPair and sends a
                // critical diagnostic, repeated on every frame that reports that tap.
                tap = new TapPair();
                Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, string.Format(CultureInfo.InvariantCulture, "Tap Ratio not configured for tap: {0}", furnaceTap), null));
            }

            // Threshold = nominal current × (1 + percent/100); for example, a nominal 40 with 25
            // percent gives 40 × 1.25 = 50.
            _overCurrent.SetOverCurrent((tap.NominalCurrent) * (1 + _overCurrentPercent / 100));
            float SecIA = Convert.ToSingle(frame["SecIA"], CultureInfo.InvariantCulture);
            float SecIB = Convert.ToSingle(frame["SecIB"], CultureInfo.InvariantCulture);
            float SecIC = Convert.ToSingle(frame["SecIC"], CultureInfo.InvariantCulture);
            // Divided by 1000 on the AC path only; the DC path passes kVARtot unscaled.
            float kVARtot = Convert.ToSingle(frame["kVARtot"], CultureInfo.InvariantCulture) / 1000;
            float kA = Convert.ToSingle(frame["AvgSecI"], CultureInfo.InvariantCulture);
            // AvgSecI (read into kA) is the tracker's main current, with the three phase currents,
            // frame time, DC flag and kVARtot alongside.
            _overCurrent.Process(kA, SecIA, SecIB, SecIC, frame.UtcDateTime, _isDC, kVARtot, 1);

            if (_isDC) SecIA = Convert.ToSingle(frame["AvgSecI"], CultureInfo.InvariantCulture);
            // Keeps the tracker's Active state from this frame; neither transition sets an event
            // code.
            if (_overCurrent.Active != _lastOvercurrent && _overCurrent.Active)
            {
                _lastOvercurrent = true;
            }
            else if (_overCurrent.Active != _lastOvercurrent && !_overCurrent.Active)
            {
                _lastOvercurrent = false;
            }

            frame["ShortCircuitTimeA"] = _overCurrent.OCTimeA;
            frame["ShortCircuitTimeB"] = _overCurrent.OCTimeB;
            frame["ShortCircuitTimeC"] = _overCurrent.OCTimeC;
            frame["ShortCircuitCntA"] = (float)_overCurrent.OCCounterA;
            frame["ShortCircuitCntB"] = (float)_overCurrent.OCCounterB;
            frame["ShortCircuitCntC"] = (float)_overCurrent.OCCounterC;
            // Average time per episode scaled by 60, e.g. OCTimeA 2 with 4 episodes gives 2 × 60 /
            // 4 = 30; a zero count writes 0 instead of dividing.
            frame["TimeToClearSCA"] = _overCurrent.OCCounterA == 0 ? 0 : _overCurrent.OCTimeA * 60 / _overCurrent.OCCounterA;
            frame["TimeToClearSCB"] = _overCurrent.OCCounterB == 0 ? 0 : _overCurrent.OCTimeB * 60 / _overCurrent.OCCounterB;
            frame["TimeToClearSCC"] = _overCurrent.OCCounterC == 0 ? 0 : _overCurrent.OCTimeC * 60 / _overCurrent.OCCounterC;

            return result;
        }
        private string ProcessEventDC(Frame frame)
        {
            if (frame == null) throw new ArgumentNullException("frame");
            string result = null;

            int furnaceTap = Convert.ToByte(frame["FurnaceTap"], CultureInfo.InvariantCulture);
            TapPair tap;
            try
            {
                tap = (TapPair)_tapPair[furnaceTap];
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception)
            {
                tap = new TapPair();
                Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, string.Format(CultureInfo.InvariantCulture, "Tap Ratio not configured for tap: {0}", furnaceTap), null));
            }

            // Rebuilt each frame for the same reason as on the AC path, since a tap change alters
            // the nominal current.
            _overCurrent.SetOverCurrent((tap.NominalCurrent) * (1 + _overCurrentPercent / 100));
            float SecIA = Convert.ToSingle(frame["SecIA"], CultureInfo.InvariantCulture);
            float SecIB = Convert.ToSingle(frame["SecIB"], CultureInfo.InvariantCulture);
            float SecIC = Convert.ToSingle(frame["SecIC"], CultureInfo.InvariantCulture);
            float AvgSecI = Convert.ToSingle(frame["AvgSecI"], CultureInfo.InvariantCulture);
            // Passed through unscaled, unlike the AC path's division by 1000.
            float kVARtot = Convert.ToSingle(frame["kVARtot"], CultureInfo.InvariantCulture);
            _overCurrent.Process(AvgSecI, SecIA, SecIB, SecIC, frame.UtcDateTime, _isDC, kVARtot, 1);
            if (_overCurrent.Active != _lastOvercurrent && _overCurrent.Active)
            {
                _lastOvercurrent = true;
            }
            else if (_overCurrent.Active != _lastOvercurrent && !_overCurrent.Active)
            {
                _lastOvercurrent = false;
            }

            frame["ShortCircuitTimeA"] = _overCurrent.OCTimeA;
            frame["ShortCircuitTimeB"] = _overCurrent.OCTimeB;
            frame["ShortCircuitTimeC"] = _overCurrent.OCTimeC;
            frame["ShortCircuitCntA"] = (float)_overCurrent.OCCounterA;
            frame["ShortCircuitCntB"] = (float)_overCurrent.OCCounterB;
            frame["ShortCircuitCntC"] = (float)_overCurrent.OCCounterC;
            // Same zero-count guard and × 60 averaging as the AC path.
            frame["TimeToClearSCA"] = _overCurrent.OCCounterA == 0 ? 0 : _overCurrent.OCTimeA * 60 / _overCurrent.OCCounterA;
            frame["TimeToClearSCB"] = _overCurrent.OCCounterB == 0 ? 0 : _overCurrent.OCTimeB * 60 / _overCurrent.OCCounterB;
            frame["TimeToClearSCC"] = _overCurrent.OCCounterC == 0 ? 0 : _overCurrent.OCTimeC * 60 / _overCurrent.OCCounterC;

            return result;
        }
        /// <summary>
        /// Owns the per-phase times and counters that persist between frames.
        /// </summary>
        private ExecOCurrent _overCurrent;
        private float _overCurrentPercent;
        private Hashtable _tapPair;
        /// <summary>
        /// Tracker Active value seen on the previous frame.
        /// </summary>
        private bool _lastOvercurrent;
        private bool _isDC;
    }
}
