/*
 * Detects single-phasing from each frame's currents and reports a transition code when the
 * condition starts or ends. One SPhasing instance keeps per-phase times and counts across frames
 * until Reset. ProcessEvent first derives a current flag whose source and threshold depend on
 * whether the system is digit-arc and, otherwise, PX1. It then calls the DC, AC or module-aware
 * overload of the tracker. It compares the tracker's Active state with the previous frame's to
 * return "SngOn" or "SngOff", and copies the tracker's totals into the frame.
 */
using System;
using System.Globalization;

namespace Nexus
{
    public sealed class ExecuteEventSinglePhasing : ExecuteEvents
    {
        public ExecuteEventSinglePhasing(DBWriterEventHandler dbWriterHandler, bool isDC, float lowPowerDC, float highCurrentDC, bool systemIsAlert)
            : base(dbWriterHandler, systemIsAlert)
        {
            // Created before Reset is called, because Reset dereferences it.
            _singlePhasing = new SPhasing();
            _lastSinglePhasing = false;
            _lowPowerDC = lowPowerDC;
            _highCurrentDC = highCurrentDC;
            _isDC = isDC;
            Reset();
        }
        public override bool AutoReset
        {
            get
            {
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
            _singlePhasing.Reset();
        }
        public override string ProcessEvent(Frame frame)
        {
            if (frame == null) throw new ArgumentNullException("frame");
            string result = null;
            float SecIA = Convert.ToSingle(frame["SecIA"], CultureInfo.InvariantCulture);
            float SecIB = Convert.ToSingle(frame["SecIB"], CultureInfo.InvariantCulture);
            float SecIC = Convert.ToSingle(frame["SecIC"], CultureInfo.InvariantCulture);
            float kWtot = Convert.ToSingle(frame["kWtot"], CultureInfo.InvariantCulture);
            float AvgSecI = Convert.ToSingle(frame["AvgSecI"], CultureInfo.InvariantCulture);
            bool zeroCurrent = false;
            // Digit-arc systems take a separate path that also passes per-phase module states to
            // the tracker.
            if (!DigitArcValidator.Instance.IsDigitArc)
            {
                if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1)
                {
                    // On PX1 the flag is true when FurnaceZeroCurrent reads 0.
                    zeroCurrent = Convert.ToInt32(frame["FurnaceZeroCurrent"], CultureInfo.InvariantCulture) == 0;
                }
                else
                {
                    // On other non-digit-arc systems the flag is true when AvgPriI exceeds 100;
                    // the digit-arc branch uses 5.
                    zeroCurrent = Convert.ToSingle(frame["AvgPriI"], CultureInfo.InvariantCulture) > 100;
                }
                // DC passes total power and average current together with the configured low-power
                // and high-current limits; AC passes the three phase currents.
                if (_isDC) _singlePhasing.Process_DC(zeroCurrent, kWtot, AvgSecI, _lowPowerDC, _highCurrentDC);
                else _singlePhasing.Process(zeroCurrent, SecIA, SecIB, SecIC);
            }
            else
            {
                zeroCurrent = Convert.ToSingle(frame["AvgPriI"], CultureInfo.InvariantCulture) > 5;
                bool ModuleA_ON = false;
                bool ModuleB_ON = false;
                bool ModuleC_ON = false;
                int TripsAndAlarmsBit14and15 = Convert.ToInt32(frame["TripsAndAlarms"], CultureInfo.InvariantCulture);
                // Shift binds tighter than &, so these test bits 12, 13 and 14; e.g. 0x3000 sets A
                // and B on and leaves C off.
                ModuleA_ON = (TripsAndAlarmsBit14and15 & 0x01 << 12) > 0;
                ModuleB_ON = (TripsAndAlarmsBit14and15 & 0x01 << 13) > 0;
                ModuleC_ON = (TripsAndAlarmsBit14and15 & 0x01 << 14) > 0;

                _singlePhasing.Process(zeroCurrent, SecIA, SecIB, SecIC, ModuleA_ON, ModuleB_ON, ModuleC_ON);
            }

            // Edge detection: a code is returned only on the frame where Active flips, and null
            // while it stays the same.
            if (_singlePhasing.Active != _lastSinglePhasing && _singlePhasing.Active)
            {
                result = "SngOn";
                _lastSinglePhasing = true;
            }
            else if (_singlePhasing.Active != _lastSinglePhasing && !_singlePhasing.Active)
            {
                result = "SngOff";
                _lastSinglePhasing = false;
            }

            // Written on every frame whether or not a transition occurred.
            frame["SinglePTimeA"] = _singlePhasing.SPTimeA;
            frame["SinglePTimeB"] = _singlePhasing.SPTimeB;
            frame["SinglePTimeC"] = _singlePhasing.SPTimeC;
            frame["SinglePCntA"] = (float)_singlePhasing.CountA;
            frame["SinglePCntB"] = (float)_singlePhasing.CountB;
            frame["SinglePCntC"] = (float)_singlePhasing.CountC;

            return result;
        }
        private SPhasing _singlePhasing;
        private bool _lastSinglePhasing;
        private bool _isDC;
        private float _lowPowerDC;
        private float _highCurrentDC;
    }
}
