/*
 * Accumulates heat totals across successive frames and writes them back: MWH from a wrapping
 * watt-hour counter, I2T, minutes on, minutes off, tap-to-tap minutes, Utilization, Kwh_per_Ton,
 * I2T_per_MWH and Shift. It reads IsON and SecI2 from an ExecFurnace, so these reflect that
 * furnace's latest Execute. CalculateInternals sets the elapsed seconds that every time and I2T
 * accumulator adds, so it runs before them. _firstScan makes the first frame after construction or
 * Reset seed the counter baseline. PX1 systems derive I2T, RWI and I2T_per_MWH directly from frame
 * totals; DigitArc systems take charges, taps, pressures and heat totals from their own keys.
 */
using System;
using System.Globalization;

namespace Nexus
{
    public class ExecHeat : IExecute
    {
        /// <summary>
        /// Per-phase accumulators of squared secondary current times hours; they grow only while
        /// the furnace is on and are cleared by Reset.
        /// </summary>
        private float _accumI2Ta = 0;
        private float _accumI2Tb = 0;
        private float _accumI2Tc = 0;
        /// <summary>
        /// Counter value treated as zero energy; MWH is the counter's wrapped distance from this
        /// baseline.
        /// </summary>
        private ulong _totalMWH;
        private ulong whDifferenceT;
        /// <summary>
        /// Seconds since the previous frame; set to 1 on the first scan and for gaps over 600 s.
        /// </summary>
        private float _elapsedSeconds;
        private System.DateTime _lastTimeStamp = System.DateTime.UtcNow;
        /// <summary>
        /// Minutes accumulated while off, while on, and in total since the last Reset.
        /// </summary>
        private float _powerOff = 0;
        private float _accumPwrOn = 0;
        private float _accumTapToTap = 0;
        /// <summary>
        /// Must be 1, 2 or 3, or CalculateShift throws; the start values are hours of the day,
        /// where 6.5 means 06:30.
        /// </summary>
        private int _shiftCount = 3;
        private float _shift1Start = 7;
        private float _shift2Start = 15;
        private float _shift3Start = 23;
        private ExecFurnace _furnace;
        /// <summary>
        /// DigitArc only: the largest I2HHeat sum seen, so a lower later reading never reduces I2T.
        /// </summary>
        private float _accumPX3I2T = 0;
        /// <summary>
        /// DigitArc only: the largest RWIHeat sum seen while the furnace was on.
        /// </summary>
        private long _accumPX3RWI = 0;
        /// <summary>
        /// Starts at 1 and rises each time ActualCharge exceeds the highest charge index seen so
        /// far.
        /// </summary>
        private int _numberOfChargesPX3 = 1;
        private int _lastChargePX3 = 0;
        private bool _twinShellFurnace;
        /// <summary>
        /// Counter value from the previous frame, used to spot jumps larger than 1e6 Wh.
        /// </summary>
        private ulong _previousRWattHour;

        private int _shellId = 1;
        private int _previousShellId = Int32.MaxValue;
        private ulong _totalAccumRWattHour;
        private ulong[] _totalAccumRWattHourT = new ulong[2];
        private bool _systemIsAlert;

        /// <summary>
        /// True until the first full non-PX1 Execute completes, and again after Reset.
        /// </summary>
        private bool _firstScan = true;

        public ExecHeat(ExecFurnace furnace, int shiftCount, float[] shiftStart, bool twinShellFurnace,
                         int shellId, bool systemIsAlert)
        {
            _furnace = furnace;
            _shiftCount = shiftCount;
            // shiftStart must hold at least three values even when fewer shifts are configured;
            // otherwise an IndexOutOfRangeException is thrown.
            _shift1Start = shiftStart[0];
            _shift2Start = shiftStart[1];
            _shift3Start = shiftStart[2];
            _twinShellFurnace = twinShellFurnace;
            _shellId = shellId;
            _systemIsAlert = systemIsAlert;
        }

        /// <summary>
        /// Clears the per-heat accumulators and sets _firstScan, so the next frame re-seeds the MWH
        /// baseline and counts as one elapsed second.
        /// </summary>
        public void Reset()
        {
            _firstScan = true;

            _powerOff = 0;
            _accumI2Ta = 0;
            _accumI2Tb = 0;
            _accumI2Tc = 0;
            _accumPwrOn = 0;
            _accumTapToTap = 0;
            _accumPX3I2T = 0;
            _accumPX3RWI = 0;
            _totalAccumRWattHour = 0;
            _previousRWattHour = 0;
            _numberOfChargesPX3 = 1;
            _lastChargePX3 = 0;
        }

        #region Public Methods

        public void Execute(Frame frame)
        {
            if (_systemIsAlert) return;

            // On PX1, I2T = (I2HA + I2HB + I2HC) × 1e6; for example, 1.2 + 1.3 + 1.5 gives 4.0e6.
            // RWI is 1000 times the mean of the three TotalRWI values. Utilization reads PwrOn and
            // TapToTap as already present in the frame.
            if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1)
            {
                if (frame["Shift"] == null)
                {
                    frame["Shift"] = CalculateShift(frame.DateTime);
                }
                frame["I2T"] = (System.Convert.ToSingle(frame["I2HA"], CultureInfo.InvariantCulture) + System.Convert.ToSingle(frame["I2HB"], CultureInfo.InvariantCulture) + System.Convert.ToSingle(frame["I2HC"], CultureInfo.InvariantCulture)) * 1e6f;
                frame["RWI"] = 1000f * (System.Convert.ToSingle(frame["TotalRWIA"], CultureInfo.InvariantCulture) + System.Convert.ToSingle(frame["TotalRWIB"], CultureInfo.InvariantCulture) + System.Convert.ToSingle(frame["TotalRWIC"], CultureInfo.InvariantCulture)) / 3f;

                // Written only when MWH is present; a zero MWH stores 0 instead of dividing.
                if (frame["MWH"] != null)
                {
                    frame["I2T_per_MWH"] = 0;
                    if (System.Convert.ToSingle(frame["MWH"], CultureInfo.InvariantCulture) != 0)
                    {
                        frame["I2T_per_MWH"] = System.Convert.ToSingle(frame["I2T"], CultureInfo.InvariantCulture) / System.Convert.ToSingle(frame["MWH"], CultureInfo.InvariantCulture);
                    }
                }

                frame["Utilization"] = this.CalculateUtilization(frame);
                return;
            }

            // Elapsed time must be set first, because every accumulator below adds it.
            CalculateInternals(frame);

            this.CalculateMWH(frame);

            if (DigitArcValidator.Instance.IsDigitArc)
            {
                frame["HeatNumber"] = this.CalculateHeatNumber(frame);

                double totalWeights = 0;
                int actualCharge = System.Convert.ToInt32(frame["Operation_Charges_ActualCharge"], CultureInfo.InvariantCulture);
                // The bound is inclusive, so ActualCharge 2 sums ChargeWeight1 to ChargeWeight3;
                // null values add 0.
                for (int x = 0; x <= actualCharge; x++)
                {
                    var t = System.Convert.ToDouble(frame[String.Format("Operation_Charges_ChargeWeight{0}", (x + 1))], CultureInfo.InvariantCulture);
                    totalWeights += t;
                }

                // Only increases are counted; a lower ActualCharge adds nothing until it exceeds
                // the previous highest value.
                if (actualCharge > _lastChargePX3)
                {
                    _lastChargePX3 = actualCharge;
                    _numberOfChargesPX3++;
                }

                frame["Weight"] = totalWeights;
                frame["ChargeNumber"] = System.Convert.ToInt32(frame["Operation_Charges_ActualCharge"],
                    CultureInfo.InvariantCulture);
                frame["NumberOfCharges"] = _numberOfChargesPX3;
                frame["FurnaceTap"] = System.Convert.ToInt32(frame["TapStatus_FurnaceTapActual"],
                    CultureInfo.InvariantCulture);
                frame["ReactorTap"] = System.Convert.ToInt32(frame["TapStatus_ReactorTapActual"],
                    CultureInfo.InvariantCulture);
                frame["SubstationTap"] = System.Convert.ToInt32(frame["TapStatus_SubstationTapActual"],
                    CultureInfo.InvariantCulture);
                frame["Press1"] = System.Convert.ToInt32(frame["MeasuredPressure_Pressure1"],
                    CultureInfo.InvariantCulture);
                frame["Press2"] = System.Convert.ToInt32(frame["MeasuredPressure_Pressure2"],
                    CultureInfo.InvariantCulture);
                frame["Press3"] = System.Convert.ToInt32(frame["MeasuredPressure_Pressure3"],
                    CultureInfo.InvariantCulture);

                float px3I2T = System.Convert.ToSingle(frame["I2HHeat1"], CultureInfo.InvariantCulture)
                               + System.Convert.ToSingle(frame["I2HHeat2"], CultureInfo.InvariantCulture)
                               + System.Convert.ToSingle(frame["I2HHeat3"], CultureInfo.InvariantCulture);

                if (px3I2T > _accumPX3I2T)
                {
                    _accumPX3I2T = px3I2T;
                }

                Int64 px3RWI = System.Convert.ToInt64(frame["RWIHeat1"], CultureInfo.InvariantCulture)
                             + System.Convert.ToInt64(frame["RWIHeat2"], CultureInfo.InvariantCulture)
                             + System.Convert.ToInt64(frame["RWIHeat3"], CultureInfo.InvariantCulture);

                if (_furnace.IsON && _accumPX3RWI < px3RWI)
                {
                    _accumPX3RWI = px3RWI;
                }

                // Integer division of a long: 1000 gives 333, stored boxed as a long.
                frame["RWI"] = _accumPX3RWI / 3;
                frame["I2T"] = _accumPX3I2T;

            }
            else
            {
                this.AccumulateI2T();
                frame["I2T"] = CalculateI2T();
            }

            // A Shift value already in the frame is kept.
            if (frame["Shift"] == null)
            {
                frame["Shift"] = CalculateShift(frame.DateTime);
            }

            // Must come before Utilization, which reads PwrOn and TapToTap back from the frame.
            frame["PwrOn"] = this.CalculatePwrOn();
            frame["TapToTap"] = this.CalculateTapToTap();

            frame["Utilization"] = this.CalculateUtilization(frame);
            frame["TotalPwrOff"] = this.CalculateTotalPwrOff();

            frame["Kwh_per_Ton"] = this.CalculateKwhTon(frame);
            frame["I2T_per_MWH"] = CalculateI2TMWH(frame);

            // Later frames use real elapsed time and keep the counter baseline.
            _firstScan = false;
        }


        /// <summary>
        /// Returns HeatID3 × 10000 + HeatID4; for example, 12 and 345 give 120345. Null keys count
        /// as 0, and values outside the short range make Convert.ToInt16 throw.
        /// </summary>
        private int CalculateHeatNumber(Frame frame)
        {
            int y = 0;
            int x = 0;
            if (frame["HeatID3"] != null)
            {
                y = System.Convert.ToInt16(frame["HeatID3"]);
            }
            if (frame["HeatID4"] != null)
            {
                x = System.Convert.ToInt16(frame["HeatID4"]);
            }
            return System.Convert.ToInt32(x) + System.Convert.ToInt32(y) * 10000;
        }

        /// <summary>
        /// On the first scan the baseline equals the counter, so MWH starts at 0. If the counter
        /// moves more than 1e6 Wh in one frame, the baseline is shifted so MWH keeps its pre-jump
        /// value. Example: baseline 1,000,000, previous 2,000,000 and new 5,000,000 give wdiff
        /// 1,000,000 and a new baseline of 4,000,000, so MWH stays 1.0.
        /// </summary>
        private void CalculateMWH(Frame frame)
        {
            if (DigitArcValidator.Instance.IsDigitArc == false)
            {
                ulong newWattHour;
                newWattHour = System.Convert.ToUInt64(frame["RWattHour"], CultureInfo.InvariantCulture);

                if (_firstScan)
                {
                    _totalMWH = newWattHour;
                    _previousRWattHour = newWattHour;
                }
                ulong useWatthour = 0;

                // Making sure "wrap around" is taken into account
                // Condition and risk -> large jumps in rollover test will throw off calculations if not accounted for
                if (getWHDifference(newWattHour, _previousRWattHour) > Math.Pow(10, 6))
                {
                    ulong wdiff = getWHDifference(_previousRWattHour, _totalMWH);
                    // When wdiff exceeds the new reading, the unchecked ulong arithmetic lets the
                    // subtraction wrap and the addition bring it back. Example: wdiff 4,000,000
                    // and new 500 give 10,000,000 + 500 − 4,000,000 = 6,000,500, and the wrapped
                    // distance from 6,000,500 up to 500 is 4,000,000.
                    if (wdiff > newWattHour)
                    {
                        _totalMWH = this.getAdjuster(wdiff);
                    }
                    else
                    {
                        _totalMWH = 0;
                    }
                    _totalMWH = _totalMWH + (newWattHour - wdiff);
                }

                _previousRWattHour = newWattHour;
                useWatthour = getWHDifference(newWattHour, _totalMWH);
                frame["MWH"] = System.Convert.ToSingle(useWatthour) / 1000000.0f;
            }
        }

        /// <summary>
        /// Distance from reference up to rwh, treating the counter as wrapping at the next power of
        /// ten at or above reference. Example: reference 9,999,000 and rwh 500 give 10,000,000 +
        /// 500 − 9,999,000 = 1,500.
        /// </summary>
        ulong getWHDifference(ulong rwh, ulong reference)
        {
            ulong difference;
            if (rwh >= reference)
            {
                difference = rwh - reference;
            }
            else
            {
                difference = getAdjuster(reference) + rwh - reference;
            }
            return difference;
        }

        /// <summary>
        /// Smallest power of ten at or above reference: 9,999,000 gives 10,000,000 and 1,000,000
        /// gives itself; a reference of 0 gives 0, since Log10(0) is negative infinity.
        /// </summary>
        ulong getAdjuster(ulong reference)
        {
            return System.Convert.ToUInt64(Math.Pow(10, Math.Ceiling(Math.Log10(reference))));
        }

        /// <summary>
        /// Gaps above 600 s are counted as 1 s, so they add at most one second to the accumulators;
        /// a timestamp that moves backwards gives a negative value, which is passed on unchanged.
        /// </summary>
        private void CalculateInternals(Frame frame)
        {
            System.DateTime currentTimeStamp = frame.UtcDateTime;

            if (!_firstScan)    // Set the _elapsedSeconds properly after the first scan
            {
                System.TimeSpan elapsedTimeSpan = currentTimeStamp.Subtract(_lastTimeStamp);
                _elapsedSeconds = (float)elapsedTimeSpan.TotalSeconds;
            }
            else
            {
                _elapsedSeconds = 1; // Just need this to equal something to compute RWI the very first time
            }
            if (_elapsedSeconds > 60 * 10)
                _elapsedSeconds = 1;
            _lastTimeStamp = frame.UtcDateTime;
        }

        private object CalculatePwrOn()
        {
            if (_furnace.IsON)
            {
                // Adds minutes while the furnace is on; TapToTap below adds them on every frame.
                _accumPwrOn += _elapsedSeconds / 60;
            }

            return _accumPwrOn;
        }

        private object CalculateTapToTap()
        {
            _accumTapToTap += _elapsedSeconds / 60;
            return _accumTapToTap;
        }

        /// <summary>
        /// Adds squared current times hours per phase. Example: 50,000 A for 2 s adds 2.5e9 × 2 /
        /// 3600, about 1.39e6.
        /// </summary>
        private void AccumulateI2T()
        {
            if (_furnace.IsON)
            {
                float phaseA = _furnace.SecI2(0);
                float phaseB = _furnace.SecI2(1);
                float phaseC = _furnace.SecI2(2);

                _accumI2Ta += phaseA * _elapsedSeconds / 3600;
                _accumI2Tb += phaseB * _elapsedSeconds / 3600;
                _accumI2Tc += phaseC * _elapsedSeconds / 3600;
            }
        }

        private float CalculateI2T()
        {
            return _accumI2Ta + _accumI2Tb + _accumI2Tc;
        }

        /// <summary>
        /// 100 × PwrOn / TapToTap, for example 45 / 60 gives 75; null unless both values are
        /// positive.
        /// </summary>
        private object CalculateUtilization(Frame frame)
        {
            float pwrOn = System.Convert.ToSingle(frame["PwrOn"], CultureInfo.InvariantCulture);
            float t2t = System.Convert.ToSingle(frame["TapToTap"], CultureInfo.InvariantCulture);

            if (pwrOn > 0.0 && t2t > 0.0)
            {
                return 100 * pwrOn / t2t;
            }
            else
            {
                return (null);
            }
        }


        private object CalculateTotalPwrOff()
        {
            if (!_furnace.IsON)
            {
                _powerOff += _elapsedSeconds / 60;
            }

            return _powerOff;
        }

        /// <summary>
        /// Non-DigitArc: MWH × 1000 / Weight, for example 50 MWH over 100 gives 500, or null when
        /// Weight is not positive. DigitArc returns RegStatus_HeatMWH unchanged.
        /// </summary>
        private object CalculateKwhTon(Frame frame)
        {
            if (DigitArcValidator.Instance.IsDigitArc == false)
            {
                float mwh = 1000 * System.Convert.ToSingle(frame["MWH"], CultureInfo.InvariantCulture);
                float weight = System.Convert.ToSingle(frame["Weight"], CultureInfo.InvariantCulture);

                if (weight > 0.0)
                {
                    return mwh / weight;
                }
                else
                {
                    return (null);
                }
            }

            // **PX3 Code
            return System.Convert.ToSingle(frame["RegStatus_HeatMWH"], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// DigitArc skips CalculateMWH, so MWH must already be in the frame. Results are null when
        /// MWH is missing or not positive, and a missing MWH is also reported as a warning.
        /// </summary>
        private object CalculateI2TMWH(Frame frame)
        {
            if (frame["MWH"] == null)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "ExecuteCalc: MWH is null", null));
            }

            if (frame["MWH"] != null)
            {
                float mwh = System.Convert.ToSingle(frame["MWH"], CultureInfo.InvariantCulture);
                float i2t = 0;

                if (!DigitArcValidator.Instance.IsDigitArc)
                {
                    i2t = this.CalculateI2T();
                }
                else
                {
                    i2t = System.Convert.ToSingle(frame["I2T"], CultureInfo.InvariantCulture);
                }

                if (mwh > 0)
                {
                    return i2t / mwh;
                }
                else
                {
                    return (null);
                }                
            }

            return (null);
        }

        /// <summary>
        /// Returns the first shift whose start-to-end window holds the time of day; a window with
        /// end ≤ start wraps past midnight and matches times ≥ start or &lt; end. Example: starts
        /// 7, 15 and 23 at 02:30 give 2.5, matched by shift 3's wrapping window [23, 7). It uses
        /// frame.DateTime, not UTC.
        /// </summary>
        private object CalculateShift(System.DateTime timestamp)
        {
            // Shift allocation considers the remaining ms before a shift start
            // to belong to the previous shift instead of the next one.
            // Same applied to all shift identifications

            // convert current timestamp to timespan format.
            float hourMinSec = (float)timestamp.Hour + (float)timestamp.Minute / 60f + (float)timestamp.Second / 3600f;

            float[][] shifts;

            switch (_shiftCount)
            {
                case 1:
                    // The end sits just below the start, so the single window wraps and covers the
                    // whole day.
                    float prev = _shift1Start - 2.777778E-07f;
                    shifts = new float[][]{
                    new float[]{_shift1Start, prev}
                    };
                    break;
                case 2:
                    shifts = new float[][]{ 
                    new float[]{_shift1Start, _shift2Start}, 
                    new float[]{_shift2Start, _shift1Start}
                    };
                    break;
                case 3:
                    shifts = new float[][]{ 
                    new float[]{_shift1Start, _shift2Start}, 
                    new float[]{_shift2Start, _shift3Start}, 
                    new float[]{_shift3Start, _shift1Start}
                    };
                    break;
                default:
                    throw new NexusException("ShiftCount is outside limits, must be 1, 2 or 3");
            }

            for (int shift = 1; shift <= _shiftCount; shift++)
            {                
                float start = shifts[shift - 1][0];
                float end = shifts[shift - 1][1];

                if (end > start)
                {
                    if (hourMinSec >= start && hourMinSec < end)
                        return shift;
                }
                else
                {
                    if (hourMinSec >= start || hourMinSec < end)
                        return shift;
                }
            }

            // If no window matches, a critical diagnostic is sent and null is returned, so Shift
            // is stored as null.
            Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, String.Format(CultureInfo.InvariantCulture,
                "ExecuteCalc: Could not determine shift for {0} (ShiftCount={1}, Shift1Start={2}, Shift2Start={3}, Shift3Start={4})",
                    hourMinSec, _shiftCount, _shift1Start, _shift2Start, _shift3Start), null));

            return null;
        }
        #endregion
    }
}
