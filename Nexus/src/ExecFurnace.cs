/*
 * Turns each frame's phase currents and voltages into furnace values written back into the frame:
 * whether the furnace is on, average primary current and voltage, secondary phase currents,
 * FoamySlag, PriITHD and on-load and off-load primary voltage. Execute is the only entry point. It
 * first resolves the tap pair for the frame's FurnaceTap, then fills the current, voltage and
 * on-state fields that the private calculators and SecI2 read, so those values always reflect the
 * latest Execute. PX1 systems only get a FoamySlag value from SmartFactorCurrent keys and return
 * early. Non-DigitArc AC frames are also passed to an ExecRWI instance, and DigitArc frames to a
 * DAFoamySlag instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;


namespace Nexus
{
    public class ExecFurnace : IExecute
    {
        /// <summary>
        /// Built once in the constructor and reused for every frame; it receives the on state and
        /// then the frame on non-PX1, non-DigitArc systems.
        /// </summary>
        private ExecRWI _execRWI;
        /// <summary>
        /// Primary phase currents from keys Ia, Ib and Ic, refreshed on each non-PX1 Execute;
        /// CalculateSecI scales them into the secondary currents.
        /// </summary>
        private float _Ia;
        private float _Ib;
        private float _Ic;
        /// <summary>
        /// RMS of the three primary currents when the tap pair is WyeDelta, arithmetic mean
        /// otherwise; it decides the on state and is reported as AvgPriI.
        /// </summary>
        private float _Iavg;
        /// <summary>
        /// Average primary voltage, taken from Vpri on DigitArc or as the mean of the three
        /// line-to-line keys otherwise.
        /// </summary>
        private float _Vavg;
        /// <summary>
        /// Resolved at the start of each Execute; its WyeDelta flag picks the 3-CT or 2-CT formula
        /// in every calculator below.
        /// </summary>
        private TapPair _currentTapPair;
        /// <summary>
        /// Maps a tap number to a TapPair; lookups use a boxed Int32, so keys stored as another
        /// integer type would not match.
        /// </summary>
        private Hashtable _tapPair;
        private bool _isDC;
        private DAFoamySlag _daFS = new DAFoamySlag();
        /// <summary>
        /// When true, Execute returns at once and writes nothing to the frame.
        /// </summary>
        private bool _systemIsAlert;

        /// <summary>
        /// Written only by Execute; ExecHeat reads it through IsON to decide which of its
        /// accumulators advance.
        /// </summary>
        private bool _isOn;
        private bool _isConSteel;

        /// <summary>
        /// Secondary phase currents set by CalculateSecI; they keep their last values on frames
        /// whose tap is missing from the table.
        /// </summary>
        private float _SecIa;
        private float _SecIb;
        private float _SecIc;
        /// <summary>
        /// Multiplier for the averaged secondary current in DC mode; the shorter constructor passes
        /// 1.
        /// </summary>
        private float _SecIACtoDCRatio = 1;
        /// <summary>
        /// Rolling window of average primary currents, oldest first, capped at 60 entries and
        /// filled only while on in DC mode.
        /// </summary>
        private List<Single> _priIDC = new List<Single>();

        public ExecFurnace(bool isConSteel, float shortCircuitResistance, float armDistance, Hashtable tapParis)
            : this(isConSteel, shortCircuitResistance, armDistance, tapParis, false, 1f, false)
        {
        }

        public ExecFurnace(bool isConSteel, float shortCircuitResistance, float armDistance, Hashtable tapPairs, bool isDC, float secIACtoDCRatio, bool systemIsAlert)
        {
            _isConSteel = isConSteel;
            _execRWI = new ExecRWI(shortCircuitResistance, armDistance, isDC, systemIsAlert);

            // Only the reference is stored, so changes the caller later makes to this table are
            // seen here.
            _tapPair = tapPairs;
            _isDC = isDC;
            _SecIACtoDCRatio = secIACtoDCRatio;
            _systemIsAlert = systemIsAlert;
        }

        #region Properties

        public bool IsON
        {
            get
            {
                return _isOn;
            }
        }

        public bool IsConSteel
        {
            get
            {
                return _isConSteel;
            }
        }

        #endregion

        #region Public Methods

        public void Execute(Frame frame)
        {
            // In alert mode nothing is recalculated, so IsON keeps whatever value it last had.
            if (_systemIsAlert) return;

            if (frame == null)
                throw new NexusException("The frame is not defined");

            _currentTapPair = GetTapPair(frame);

            if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1)
            {
                if (frame["FurnaceZeroCurrent"] != null)
                {
                    // A value of zero means the furnace is on; when the key is absent, _isOn keeps
                    // its previous value.
                    _isOn = System.Convert.ToByte(frame["FurnaceZeroCurrent"], CultureInfo.InvariantCulture) == 0;
                }
                if (_isOn)
                {
                    try
                    {
                        // Example: 900 + 1200 + 1500 = 3600, divided by 30 gives 120, which
                        // Math.Min caps at 100. Values that cannot be converted land in the catch
                        // and clear FoamySlag.
                        var temp = (System.Convert.ToSingle(frame["SmartFactorCurrent1"], CultureInfo.InvariantCulture) + System.Convert.ToSingle(frame["SmartFactorCurrent2"], CultureInfo.InvariantCulture) + System.Convert.ToSingle(frame["SmartFactorCurrent3"], CultureInfo.InvariantCulture)) / 30;
                        frame["FoamySlag"] = Math.Min(100, temp);
                    }
                    catch
                    {
                        frame["FoamySlag"] = null;
                    }
                }
                else
                {
                    frame["FoamySlag"] = null;
                }
                return;
            }

            // A null value converts to 0 here rather than throwing.
            _Ia = System.Convert.ToSingle(frame["Ia"], CultureInfo.InvariantCulture);
            _Ib = System.Convert.ToSingle(frame["Ib"], CultureInfo.InvariantCulture);
            _Ic = System.Convert.ToSingle(frame["Ic"], CultureInfo.InvariantCulture);

            // Example: 30000, 40000 and 50000 A give sqrt((9e8 + 16e8 + 25e8) / 3), about 40825,
            // where the plain mean would be 40000.
            if (_currentTapPair.WyeDelta) // Use 3 CT Equations for internal calcs
            {
                // Square of AVG of Primary Phase Currents Squared
                _Iavg = (float)Math.Sqrt(((_Ia * _Ia) + (_Ib * _Ib) + (_Ic * _Ic)) / 3);
            }
            else
            {
                _Iavg = (_Ia + _Ib + _Ic) / 3;
            }

            // Non-DigitArc systems need at least 100 average amps to count as on; DigitArc needs
            // only 5.
            if ((!DigitArcValidator.Instance.IsDigitArc) && (!SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1))
            {
                _isOn = (_Iavg >= 100);
            }
            else
            {
                _isOn = (_Iavg >= 5);
            }

            if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1)
            {
                return;
            }

            if (_isOn && _isDC)
            {
                // Removing the oldest entry before adding keeps the window at 60;
                // CalculateFoamySlag returns null until the window is full.
                if (_priIDC.Count >= 60)
                {
                    _priIDC.RemoveAt(0);
                }

                _priIDC.Add(_Iavg);
            }

            if (DigitArcValidator.Instance.IsDigitArc)
            {
                _Vavg = System.Convert.ToSingle(frame["Vpri"], CultureInfo.InvariantCulture);
            }
            else
            {
                _Vavg = (System.Convert.ToSingle(frame["Vllab"], CultureInfo.InvariantCulture) + System.Convert.ToSingle(frame["Vllbc"], CultureInfo.InvariantCulture) + System.Convert.ToSingle(frame["Vllca"], CultureInfo.InvariantCulture)) / 3;
            }

            // A null tap converts to 0; a value above 255 makes Convert.ToByte throw
            // OverflowException.
            byte tap = System.Convert.ToByte(frame["FurnaceTap"], CultureInfo.InvariantCulture);

            // SecIA to SecIC, AvgSecI and VSecDC are only written for taps found in the table; on
            // other frames those keys are left as they were.
            if (_tapPair.ContainsKey((Int32)tap))
            {
                this.CalculateSecI(tap, frame);

                frame["AvgSecI"] = this.CalculateAvgSecI();

                if (_isDC)
                {
                    // Must follow the AvgSecI write, because CalculateDCSecV reads that value back
                    // from the frame.
                    this.CalculateDCSecV(frame);
                }
            }

            if (!DigitArcValidator.Instance.IsDigitArc
                    && !SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1
                  )
            {
                frame["FoamySlag"] = this.CalculateFoamySlag(frame);
                frame["PriITHD"] = this.CalculateAvgPriITHD(frame);
                // The on state is handed over before Execute, so the RWI calculation sees this
                // frame's state.
                _execRWI.SetFurnaceState(_isOn);
                _execRWI.Execute(frame);
            }
            else if (DigitArcValidator.Instance.IsDigitArc)
            {
                frame["FoamySlag"] = _daFS.getFoamySlag(frame);
            }

            // Written on every non-PX1 frame, whether the furnace is on or off.
            frame["AvgPriI"] = this.CalculateAvgPriI();
            frame["OffLoadPriV"] = this.CalculateOffLoadPriV();
            frame["OnLoadPriV"] = this.CalculateOnLoadPriV();
            if (DigitArcValidator.Instance.IsDigitArc)
            {
                // The 1000 scaling also applies to null: a null OffLoadPriV (furnace on) converts
                // to 0 and is stored as 0.
                frame["OffLoadPriV"] = System.Convert.ToSingle(frame["OffLoadPriV"]) * 1000;
                frame["OnLoadPriV"] = System.Convert.ToSingle(frame["OnLoadPriV"]) * 1000;
            }
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Averages the secondary currents the same way as _Iavg, then scales by _SecIACtoDCRatio
        /// in DC mode; for example, a mean of 1000 with a ratio of 1.5 gives 1500. It returns null
        /// while off.
        /// </summary>
        private object CalculateAvgSecI()
        {
            float result;

            if (_currentTapPair.WyeDelta) // Use 3 CT Equations for internal calcs
            {
                // Square of AVG of Secondary Phase Currents Squared
                result = (float)Math.Sqrt(((_SecIa * _SecIa) + (_SecIb * _SecIb) + (_SecIc * _SecIc)) / 3);
            }
            else
            {
                result = (_SecIa + _SecIb + _SecIc) / 3;
            }

            if (_isDC)
            {
                result = result * _SecIACtoDCRatio;
            }

            if (_isOn)
                return result;
            else
                return null;
        }


        /// <summary>
        /// VSecDC = kWtot / AvgSecI × 1000, for example 30000 / 60000 × 1000 = 500. It stays 0 when
        /// either key is null or the current is zero; the casts need both values boxed as float.
        /// </summary>
        private void CalculateDCSecV(Frame frame)
        {
            frame["VSecDC"] = 0;
            if (frame["AvgSecI"] != null && frame["kWtot"] != null && (float)frame["AvgSecI"] != 0)
            {
                var secKW = (float)frame["kWtot"];
                var secA = (float)frame["AvgSecI"];
                frame["VSecDC"] = (secKW / secA) * 1000;
            }
        }

        /// <summary>
        /// Returns a default TapPair when FurnaceTap is null, the tap is not in the table, or the
        /// entry is not a TapPair; thread interrupts are rethrown rather than swallowed.
        /// </summary>
        private TapPair GetTapPair(Frame frame)
        {
            TapPair tapPair = new TapPair();

            if (frame["FurnaceTap"] != null)
            {
                byte tap = System.Convert.ToByte(frame["FurnaceTap"], CultureInfo.InvariantCulture);
                if (_tapPair.ContainsKey((Int32)tap))
                {
                    try
                    {
                        tapPair = (TapPair)_tapPair[(Int32)tap];
                    }
                    catch (System.Threading.ThreadInterruptedException)
                    {
                        throw;
                    }
                    catch
                    {
                        tapPair = new TapPair();
                    }
                }
            }

            return tapPair;
        }

        /// <summary>
        /// Squared secondary current for phase 0, 1 or 2 from the last Execute; ExecHeat multiplies
        /// it by elapsed time for I2T. Any other index throws NexusException.
        /// </summary>
        public float SecI2(int phase)
        {
            switch (phase)
            {
                case 0: //Phase A
                    {
                        return _SecIa * _SecIa;
                    }
                case 1: //Phase B
                    {
                        return _SecIb * _SecIb;
                    }
                case 2: //Phase C
                    {
                        return _SecIc * _SecIc;
                    }
                default:
                    {
                        throw new NexusException(String.Format(CultureInfo.InvariantCulture, "Unknown phase {0}", phase));
                    }
            }
        }

        /// <summary>
        /// Scales each primary current by the tap ratio. With WyeDelta set, each phase becomes
        /// sqrt(|2·other1² + 2·other2² − own²| / 3), so balanced phases of 100 stay 100 because
        /// (20000 + 20000 − 10000) / 3 = 10000. Math.Abs keeps the root defined when the phases are
        /// very unbalanced.
        /// </summary>
        private void CalculateSecI(byte tap, Frame frame)
        {
            TapPair tapPair;

            try
            {
                tapPair = (TapPair)_tapPair[(Int32)tap];
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception)
            {
                tapPair = new TapPair();
            }

            _SecIa = _Ia * tapPair.Ratio;
            _SecIb = _Ib * tapPair.Ratio;
            _SecIc = _Ic * tapPair.Ratio;

            // The formula is chosen by _currentTapPair, which GetTapPair resolved from the same
            // FurnaceTap earlier in this Execute.
            if (_currentTapPair.WyeDelta) // Use 3 CT Equations
            {
                float SecIaSq = (_SecIa * _SecIa);
                float SecIbSq = (_SecIb * _SecIb);
                float SecIcSq = (_SecIc * _SecIc);

                _SecIa = (float)Math.Sqrt((Math.Abs((2 * SecIbSq) + (2 * SecIcSq) - SecIaSq)) / (float)3);
                _SecIb = (float)Math.Sqrt((Math.Abs((2 * SecIaSq) + (2 * SecIcSq) - SecIbSq)) / (float)3);
                _SecIc = (float)Math.Sqrt((Math.Abs((2 * SecIaSq) + (2 * SecIbSq) - SecIcSq)) / (float)3);
            }

            frame["SecIA"] = _SecIa;
            frame["SecIB"] = _SecIb;
            frame["SecIC"] = _SecIc;
        }

        /// <summary>
        /// Reported only while off and above 1000; otherwise null.
        /// </summary>
        private object CalculateOffLoadPriV()
        {
            return _Vavg > 1000 && _isOn == false ? (object)_Vavg : null;
        }

        /// <summary>
        /// Reported only while on; null while off.
        /// </summary>
        private object CalculateOnLoadPriV()
        {
            return _isOn == false ? null : (object)_Vavg;
        }

        private object CalculateAvgPriI()
        {
            return _Iavg;
        }

        /// <summary>
        /// Returns null while off. In DC mode it returns the standard deviation of the full
        /// 60-sample window, or null until the window is full. In AC mode it returns the RMS or
        /// mean of the three THD keys, clamped to 0..100; the IsDigitArc test leaves the value at 0
        /// when set.
        /// </summary>
        private object CalculateFoamySlag(Frame frame)
        {
            if (_isOn == false)
            {
                return null;
            }

            if (_isDC)
            {
                float[] samples = _priIDC.ToArray();
                if (samples.Length < 60)
                {
                    return null;
                }

                return CalculationsHelper.GetStandardDeviation(samples);
            }

            // AC
            float val = 0;
            float result = 0;

            if (DigitArcValidator.Instance.IsDigitArc == false)
            {
                float val1 = System.Convert.ToSingle(frame["I1THD"], CultureInfo.InvariantCulture);
                float val2 = System.Convert.ToSingle(frame["I2THD"], CultureInfo.InvariantCulture);
                float val3 = System.Convert.ToSingle(frame["I3THD"], CultureInfo.InvariantCulture);

                // Handle Delta/Wye
                if (_currentTapPair.WyeDelta) // Use 3 CT Equations
                {
                    val = (float)Math.Sqrt(((val1 * val1) + (val2 * val2) + (val3 * val3)) / 3);
                }
                else  // Use 2 CT Equations
                {
                    val = (val1 + val2 + val3) / 3;
                }

                result = val;
            }

            // Clamp example: 130 becomes 100 and −5 becomes 0.
            if (result < 0)
            {
                result = 0;
            }
            else if (result > 100)
            {
                result = 100;
            }

            return result;
        }

        /// <summary>
        /// Same averaging as the AC FoamySlag but without clamping; null while off.
        /// </summary>
        private object CalculateAvgPriITHD(Frame frame)
        {
            if (_isOn == true)
            {
                float result = 0;

                float t1 = System.Convert.ToSingle(frame["I1THD"], CultureInfo.InvariantCulture);
                float t2 = System.Convert.ToSingle(frame["I2THD"], CultureInfo.InvariantCulture);
                float t3 = System.Convert.ToSingle(frame["I3THD"], CultureInfo.InvariantCulture);

                // Handle Delta/Wye
                if (_currentTapPair.WyeDelta) // Use 3 CT Equations
                {
                    result = (float)Math.Sqrt(((t1 * t1) + (t2 * t2) + (t3 * t3)) / 3);
                }
                else  // Use 2 CT Equations
                {
                    result = (t1 + t2 + t3) / 3;
                }

                return result;
            }
            else
                return null;
        }

        #endregion
    }
}
