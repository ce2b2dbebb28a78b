/*
 * Calibrates each frame in place when calibration is enabled, and also records the pre-calibration
 * values of the FactorList variables. Execute checks the setting. ExecuteFactors pushes one sample
 * per variable into the static FactorsBuffer and reloads the six factors from the active settings.
 * FactorVariables then multiplies the currents and, for wye hookups, the voltages, power and
 * energy, rewriting the averages and totals built from them. CalibrateFactor blocks until a
 * variable's buffer holds ten samples and returns the reference divided by their average. The
 * buffers are created once in the static constructor and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Nexus
{
    /// <summary>
    /// Applies calibration factors to raw frames
    /// </summary>
    public class ExecuteFactor : IExecute
    {
        /// <summary>
        /// These factors are used to calibrate phases A, B, C
        /// </summary>
        private float _factorIa;

        /// <summary>
        /// Like _factorIa, these are overwritten from the active settings on each calibrated frame
        /// before FactorVariables reads them, so a settings change takes effect on the next frame.
        /// </summary>
        private float _factorIb;
        private float _factorIc;

        /// <summary>
        /// These factors are used to calibrate phases A, B, C voltages
        /// </summary>
        private float _factorVlna;

        /// <summary>
        /// The voltage factors scale Vln values only in the wye branch, where each is also
        /// multiplied with the same phase's current factor to scale power and energy.
        /// </summary>
        private float _factorVlnb;
        private float _factorVlnc;

        /// <summary>
        /// Capacity given to every buffer, and the number of samples CalibrateFactor waits for and
        /// averages.
        /// </summary>
        private const int FACTOR_MAX_SAMPLES = 10;

        /// <summary>
        /// Keyed by the FactorList names at type initialization; ExecuteFactors and CalibrateFactor
        /// index it with those same names.
        /// </summary>
        public static readonly Dictionary<string, CircularBuffer<float?>> FactorsBuffer;

        /// <summary>
        /// This method is executed after receiving a packet of raw data. 
        /// </summary>
        /// <remarks>
        /// Applies the calibration factors when calibration is enabled.
        /// </remarks>
        public void Execute(Frame frame)
        {
            if (frame == null)
                throw new ArgumentNullException("frame");



            // When calibration is off, ExecuteFactors is not called, so the buffers stop receiving
            // samples as well as no factors being applied.
            if (SharedSettings.Instance.ActiveSettingsModel.EnableCalibration)
                ExecuteFactors(frame);
        }

        /// <summary>
        /// Buffers the raw values of the factor variables and calibrates voltages and currents with the configured factors.
        /// It also recalculate variables that consists of current and voltage before and after calibration
        /// </summary>
        private void ExecuteFactors(Frame frame)
        {
            // Nothing is buffered or calibrated until the settings model is loaded.
            if (SharedSettings.Instance.ModelLoaded && frame != null)
            {
                short? hookup = null;
                if (frame.NameArray.Contains("Hookup"))
                {
                    // The value is unboxed, so it must be stored as a boxed short. If Hookup is
                    // absent, hookup stays null and FactorVariables skips both the wye and
                    // wye-delta branches, calibrating only currents and Iavg.
                    hookup = (short)frame["Hookup"];
                }


                // Buffering runs before FactorVariables, so the samples are the values before this
                // class multiplies them; CalibrateFactor relies on that to divide a reference by a
                // raw average.
                foreach (string key in SharedSettings.Instance.FactorList)
                {
                    int index = frame.NameArray.IndexOf(key);

                    float? item = null;

                    // A null value is pushed as null: it takes a buffer slot but CalibrateFactor
                    // leaves it out of the average.
                    if (frame.ValueArray[index] != null)
                    {
                        // Unboxing requires the stored value to be a boxed float.
                        item = (float)frame.ValueArray[index];
                    }

                    FactorsBuffer[key].PushBack(item);
                }

                _factorIa = SharedSettings.Instance.ActiveSettingsModel.FactorIa;
                _factorIb = SharedSettings.Instance.ActiveSettingsModel.FactorIb;
                _factorIc = SharedSettings.Instance.ActiveSettingsModel.FactorIc;

                _factorVlna = SharedSettings.Instance.ActiveSettingsModel.FactorVlna;
                _factorVlnb = SharedSettings.Instance.ActiveSettingsModel.FactorVlnb;
                _factorVlnc = SharedSettings.Instance.ActiveSettingsModel.FactorVlnc;



                FactorVariables(frame, hookup);
            }
        }

        /// <summary>
        /// Calibrate current values and call calibration for voltage, if it is wye,
        /// should calibrate delta statistics variables recalculating with current and voltage
        /// </summary>
        private void FactorVariables(Frame frame, short? hookup)
        {
            // Raw currents are kept before Factor overwrites them; the wye-delta branch needs them
            // to compute its ratio.
            float ia_rms_raw = (float)frame["Ia"];
            float ib_rms_raw = (float)frame["Ib"];
            float ic_rms_raw = (float)frame["Ic"];

            //Calibrate Phases A, B and C                        
            Factor(frame, "Ia", _factorIa);
            Factor(frame, "Ib", _factorIb);
            Factor(frame, "Ic", _factorIc);

            // Re-read after Factor so the averages below use calibrated currents.
            float ia_rms = (float)frame["Ia"];
            float ib_rms = (float)frame["Ib"];
            float ic_rms = (float)frame["Ic"];

            //Recalculate Iavg
            if (frame.NameArray.Contains("Iavg"))
            {
                // For example, calibrated currents of 10, 20 and 30 give Iavg = 60 / 3 = 20.
                frame["Iavg"] = (ia_rms + ib_rms + ic_rms) / 3f;
            }

            // Wye
            if (hookup != null && hookup.Value == 0)
            {
                // Counts the factors for which Helper.Compare with 1 returns true. Voltages, power
                // and energy are rewritten only when the count is above zero.
                int factorCount = 0;
                if (Helper.Compare(_factorIa, 1))
                    factorCount++;

                if (Helper.Compare(_factorIb, 1))
                    factorCount++;

                if (Helper.Compare(_factorIc, 1))
                    factorCount++;

                if (Helper.Compare(_factorVlna, 1))
                    factorCount++;

                if (Helper.Compare(_factorVlnb, 1))
                    factorCount++;

                if (Helper.Compare(_factorVlnc, 1))
                    factorCount++;

                if (factorCount > 0)
                {
                    //Calibrate Phases A, B and C Voltage                    
                    Factor(frame, "Vlna", _factorVlna);
                    Factor(frame, "Vlnb", _factorVlnb);
                    Factor(frame, "Vlnc", _factorVlnc);

                    //Recalculate Vlnavg
                    if (frame.NameArray.Contains("Vlnavg"))
                    {
                        // Vlnavg is rebuilt from the calibrated phase voltages in the same way as
                        // Iavg.
                        float vlna = (float)frame["Vlna"];
                        float vlnb = (float)frame["Vlnb"];
                        float vlnc = (float)frame["Vlnc"];
                        frame["Vlnavg"] = (vlna + vlnb + vlnc) / 3f;
                    }

                    float wattA_kw = (float)frame["kWa"];
                    float wattB_kw = (float)frame["kWb"];
                    float wattC_kw = (float)frame["kWc"];

                    // Each phase's power takes both its current and voltage factors; for example,
                    // 10 kW with factors 1.02 and 0.98 becomes 9.996 kW.
                    frame["kWa"] = wattA_kw * _factorIa * _factorVlna;
                    frame["kWb"] = wattB_kw * _factorIb * _factorVlnb;
                    frame["kWc"] = wattC_kw * _factorIc * _factorVlnc;

                    // The total is rebuilt from the scaled phases rather than scaled itself, so it
                    // stays their exact sum.
                    frame["kWtot"] = (float)frame["kWa"] + (float)frame["kWb"] + (float)frame["kWc"];

                    float VARa_kw = (float)frame["kVARa"];
                    float VARb_kw = (float)frame["kVARb"];
                    float VARc_kw = (float)frame["kVARc"];

                    // Reactive and apparent power follow the same per-phase rule and total rebuild
                    // as active power.
                    frame["kVARa"] = VARa_kw * _factorIa * _factorVlna;
                    frame["kVARb"] = VARb_kw * _factorIb * _factorVlnb;
                    frame["kVARc"] = VARc_kw * _factorIc * _factorVlnc;

                    frame["kVARtot"] = (float)frame["kVARa"] + (float)frame["kVARb"] + (float)frame["kVARc"];

                    float VAa_kw = (float)frame["kVAa"];
                    float VAb_kw = (float)frame["kVAb"];
                    float VAc_kw = (float)frame["kVAc"];

                    frame["kVAa"] = VAa_kw * _factorIa * _factorVlna;
                    frame["kVAb"] = VAb_kw * _factorIb * _factorVlnb;
                    frame["kVAc"] = VAc_kw * _factorIc * _factorVlnc;

                    frame["kVAtot"] = (float)frame["kVAa"] + (float)frame["kVAb"] + (float)frame["kVAc"];

                    if (frame.NameArray.Contains("RWattHourA") && frame.NameArray.Contains("RWattHourB") && frame.NameArray.Contains("RWattHourC"))
                    {
                        // Each energy counter must be stored as a boxed ulong for this unboxing.
                        // It is written back as a float, so later readers of these variables get a
                        // float.
                        float RWattHourA = (float)((ulong)frame["RWattHourA"])
                                            * _factorVlna * _factorIa;
                        float RWattHourB = (float)((ulong)frame["RWattHourB"])
                                            * _factorVlnb * _factorIb;
                        float RWattHourC = (float)((ulong)frame["RWattHourC"])
                                            * _factorVlnc * _factorIc;

                        frame["RWattHourA"] = RWattHourA;
                        frame["RWattHourB"] = RWattHourB;
                        frame["RWattHourC"] = RWattHourC;
                        frame["RWattHour"] = RWattHourA + RWattHourB + RWattHourC;
                    }

                    if (frame.NameArray.Contains("DWattHourA") && frame.NameArray.Contains("DWattHourB") && frame.NameArray.Contains("DWattHourC"))
                    {
                        // Same per-phase scaling and total as the RWattHour block, applied to the
                        // DWattHour counters.
                        float DWattHourA = (float)((ulong)frame["DWattHourA"])
                                            * _factorVlna * _factorIa;
                        float DWattHourB = (float)((ulong)frame["DWattHourB"])
                                            * _factorVlnb * _factorIb;
                        float DWattHourC = (float)((ulong)frame["DWattHourC"])
                                            * _factorVlnc * _factorIc;

                        frame["DWattHourA"] = DWattHourA;
                        frame["DWattHourB"] = DWattHourB;
                        frame["DWattHourC"] = DWattHourC;
                        frame["DWattHour"] = DWattHourA + DWattHourB + DWattHourC;
                    }
                }
            }

            // Wye-Delta
            if (hookup != null && hookup.Value != 0)
            {
                // In this branch only the three current factors are checked, because voltages are
                // not calibrated here.
                int factorCount = 0;
                if (Helper.Compare(_factorIa, 1))
                    factorCount++;

                if (Helper.Compare(_factorIb, 1))
                    factorCount++;

                if (Helper.Compare(_factorIc, 1))
                    factorCount++;

                if (factorCount > 0)
                {
                    float Iabc_rms = ia_rms_raw + ib_rms_raw + ic_rms_raw;
                    if (Iabc_rms != 0)
                    {
                        // Ratio of calibrated to raw current sums; for example, raw 100 + 100 +
                        // 100 = 300 and calibrated 102 + 99 + 102 = 303 give 1.01, so a kWtot of
                        // 500 becomes 505.
                        float displacement_factor = (ia_rms + ib_rms + ic_rms) / Iabc_rms;

                        float kwatt_tot = (float)frame["kWtot"];
                        // Only the totals are scaled here; the per-phase kW, kVAR and kVA values
                        // are left as received.
                        frame["kWtot"] = kwatt_tot * displacement_factor;

                        float kVAR_tot = (float)frame["kVARtot"];
                        frame["kVARtot"] = kVAR_tot * displacement_factor;

                        float kVA_tot = (float)frame["kVAtot"];
                        frame["kVAtot"] = kVA_tot * displacement_factor;
                    }
                }
            }
        }

        /// <summary>
        /// Calibrate a single variable
        /// </summary>
        private static void Factor(Frame frame, string variable, float? factor)
        {
            // The variable is rewritten only when Helper.Compare(factor, 1) returns true;
            // otherwise the frame value is left unchanged.
            if (factor != null && Helper.Compare((float)factor, 1))
            {
                int index = frame.NameArray.IndexOf(variable);

                try
                {
                    // Convert.ToSingle accepts any convertible numeric type, so the stored value
                    // becomes a float whatever its original type.
                    frame.ValueArray[index] = Convert.ToSingle(frame[variable]) * (float)factor;
                }
                catch (InvalidCastException e)
                {
                    // A failed conversion is reported as a critical diagnostic and the original
                    // value stays in the frame.
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, string.Format("ExecuteFactor: Invalid Cast {0} = {1}", variable, frame.ValueArray[index]), e));
                }
                catch (OverflowException e)
                {
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Critical, string.Format("ExecuteFactor: Overflow {0} = {1}", variable, frame.ValueArray[index]), e));
                }

            }
        }

        /// <summary>
        /// Static and blocking: it waits for the named buffer to hold ten samples, then returns the
        /// correction factor that maps their average onto the reference.
        /// </summary>
        public static float CalibrateFactor(string factor, float reference)
        {
            // Polls once a second on the calling thread, and keeps waiting for as long as fewer
            // than ten samples have been pushed.
            while (FactorsBuffer[factor].Size < FACTOR_MAX_SAMPLES)
            {
                Thread.Sleep(1000);
            }
            List<float> values = new List<float>();
            // Reads all ten slots. Null samples are left out, so the average may cover fewer than
            // ten values.
            for (int i = 0; i < FACTOR_MAX_SAMPLES; i++)
            {
                // garante a nullability e explicita o valor
                float? buffer = FactorsBuffer[factor][i];
                // Null samples are skipped and do not enter the average.
                if (buffer != null)
                {
                    values.Add((float)buffer);
                }
            }
            // For example, samples averaging 225 with a reference of 230 give a factor of 230 /
            // 225, about 1.022.
            float actual_value = values.Any() ? values.Average() : 0f;

            // A zero average, including the case where every sample is null, returns 1 instead of
            // dividing by zero.
            return actual_value == 0 ?  1f : reference / actual_value;
        }

        private static void InitFactors()
        {
            foreach (string key in SharedSettings.Instance.FactorList)
            {
                // Dictionary.Add throws on a repeated key, so a duplicate name in FactorList makes
                // type initialization fail.
                FactorsBuffer.Add(key, new CircularBuffer<float?>(FACTOR_MAX_SAMPLES));
            }
        }


        /// <summary>
        /// The dictionary must exist before InitFactors adds to it, and this runs once before the
        /// type is first used.
        /// </summary>
        static ExecuteFactor()
        {
            FactorsBuffer = new Dictionary<string, CircularBuffer<float?>>();

            InitFactors();
        }


    }
}
