/*
 * Scales a frame's raw meter readings to primary-side values in place, using current and potential
 * transformer ratios read from the same frame. The constructor fixes two switches. One is an alert
 * flag that turns Execute into a no-op. The other is a meter-model flag from shared settings that
 * keeps all ratios at 1. Execute derives the three ratios, then multiplies currents by the CT
 * ratio, voltages by the PT or auxiliary PT ratio, and kVA, kVAR and kW by the product of CT and
 * PT, skipping any reading that is null. When the DigitArc validator reports DigitArc, the frame
 * is left untouched.
 */
using System;
using Nexus.Models;

namespace Nexus
{
    /// <summary>
    /// CT/PT Ratio class used to scale values for variables
    /// </summary>
    public class ExecuteCTPTScale : IExecute
    {
        /// <summary>
        /// Fixed at construction; when true, Execute returns before it even checks the frame for
        /// null.
        /// </summary>
        readonly bool _systemIsAlert;
        /// <summary>
        /// Read once from the active meter model in the constructor, so a later change to the
        /// settings does not affect this instance.
        /// </summary>
        readonly bool _ignoreCTPTRatios;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecuteCTPTScale"/> object.
        /// </summary>
        /// <param name="systemIsAlert">A system is in alert.</param>
        public ExecuteCTPTScale(bool systemIsAlert)
        {
            _systemIsAlert = systemIsAlert;
            MeterModel meter = Helper.GetMeterModel(SharedSettings.Instance.ActiveSettingsModel.PMMeterModel);
            _ignoreCTPTRatios = meter.IgnoreCTPTRatios;
        }

        /// <summary>
        /// Scale frame with CT/PT Ratio.
        /// </summary>
        /// <param name="frame">Frame to execute logic on.</param>
        public void Execute(Frame frame)
        {
            if (_systemIsAlert)
            {
                return;
            }

            if (frame == null)
            {
                throw new ArgumentNullException("frame");
            }

            // Each ratio defaults to 1, so a missing or ignored ratio leaves the matching readings
            // at their raw scale while the multiplications below still run.
            float ctRatio = 1;
            float ptRatio = 1;
            float auxPtRatio = 1;

            //Nexus does not calculate CtPtRatios in "DigitARC"), scaling is done within Digit ARC.
            if (!DigitArcValidator.Instance.IsDigitArc)
            {
                if (!_ignoreCTPTRatios)
                {
                    try
                    {
                        // The ratio is numerator over denominator: 600/5 gives 120, which turns a
                        // raw Ia of 2.5 into 300. Unboxing a null entry throws
                        // NullReferenceException, and the empty catch then keeps the ratio at 1.
                        ctRatio = (float)frame["CTRatioNum"] / (float)frame["CTRatioDen"];
                    }
                    catch (NullReferenceException)
                    {
                    }

                    try
                    {
                        ptRatio = (float)frame["PTRatioNum"] / (float)frame["PTRatioDen"];
                    }
                    catch (NullReferenceException)
                    {
                    }

                    try
                    {
                        // The auxiliary ratio is computed only when both names exist in the frame;
                        // otherwise auxPtRatio stays 1 and Vaux keeps its raw value.
                        if (frame.NameArray.Contains("AuxPTRatioNum") && frame.NameArray.Contains("AuxPTRatioDen"))
                        {
                            auxPtRatio = (float)frame["AuxPTRatioNum"] / (float)frame["AuxPTRatioDen"];
                        }
                    }
                    catch (NullReferenceException)
                    {
                    }
                }

                // Every scaled reading is written back as a float; a null reading is skipped and
                // stays null.
                if (frame["Ia"] != null)
                {
                    frame["Ia"] = ctRatio * (float)frame["Ia"];
                }

                if (frame["Ib"] != null)
                {
                    frame["Ib"] = ctRatio * (float)frame["Ib"];
                }

                if (frame["Ic"] != null)
                {
                    frame["Ic"] = ctRatio * (float)frame["Ic"];
                }

                if (frame["Inmeas"] != null)
                {
                    frame["Inmeas"] = ctRatio * (float)frame["Inmeas"];
                }

                // Unlike the phase currents, Incalc is read only when NameArray lists it.
                if (frame.NameArray.Contains("Incalc") && (frame["Incalc"] != null))
                {
                    frame["Incalc"] = ctRatio * (float)frame["Incalc"];
                }

                if (frame["Vlna"] != null)
                {
                    frame["Vlna"] = ptRatio * (float)frame["Vlna"];
                }

                if (frame["Vlnb"] != null)
                {
                    frame["Vlnb"] = ptRatio * (float)frame["Vlnb"];
                }

                if (frame["Vlnc"] != null)
                {
                    frame["Vlnc"] = ptRatio * (float)frame["Vlnc"];
                }

                // For a Hookup value of 1 or 2, the line-to-neutral voltages just scaled are
                // cleared to null, leaving only the line-to-line voltages; any other value keeps
                // them.
                if (frame.NameArray.Contains("Hookup"))
                {
                    if (frame["Hookup"] != null && int.Parse(frame["Hookup"].ToString()) == 1)
                    {
                        frame["Vlna"] = null;
                        frame["Vlnb"] = null;
                        frame["Vlnc"] = null;
                    }
                    else if (frame["Hookup"] != null && int.Parse(frame["Hookup"].ToString()) == 2)
                    {
                        frame["Vlna"] = null;
                        frame["Vlnb"] = null;
                        frame["Vlnc"] = null;
                    }
                }

                if (frame["Vllab"] != null)
                {
                    frame["Vllab"] = ptRatio * (float)frame["Vllab"];
                }

                if (frame["Vllbc"] != null)
                {
                    frame["Vllbc"] = ptRatio * (float)frame["Vllbc"];
                }

                if (frame["Vllca"] != null)
                {
                    frame["Vllca"] = ptRatio * (float)frame["Vllca"];
                }

                // Vaux is scaled by the auxiliary PT ratio, not the main one.
                if (frame.NameArray.Contains("Vaux") && (frame["Vaux"] != null))
                {
                    frame["Vaux"] = auxPtRatio * (float)frame["Vaux"];
                }

                // Apparent, reactive and real power scale by both ratios. For example, CT 120 and
                // PT 60 turn a raw kWtot of 1.5 into 120 × 60 × 1.5 = 10800.
                if (frame["kVAa"] != null)
                {
                    frame["kVAa"] = ctRatio * ptRatio * (float)frame["kVAa"];
                }

                if (frame["kVAb"] != null)
                {
                    frame["kVAb"] = ctRatio * ptRatio * (float)frame["kVAb"];
                }

                if (frame["kVAc"] != null)
                {
                    frame["kVAc"] = ctRatio * ptRatio * (float)frame["kVAc"];
                }

                if (frame["kVAtot"] != null)
                {
                    frame["kVAtot"] = ctRatio * ptRatio * (float)frame["kVAtot"];
                }

                if (frame["kVARa"] != null)
                {
                    frame["kVARa"] = ctRatio * ptRatio * (float)frame["kVARa"];
                }

                if (frame["kVARb"] != null)
                {
                    frame["kVARb"] = ctRatio * ptRatio * (float)frame["kVARb"];
                }

                if (frame["kVARc"] != null)
                {
                    frame["kVARc"] = ctRatio * ptRatio * (float)frame["kVARc"];
                }

                if (frame["kVARtot"] != null)
                {
                    frame["kVARtot"] = ctRatio * ptRatio * (float)frame["kVARtot"];
                }

                if (frame["kWa"] != null)
                {
                    frame["kWa"] = ctRatio * ptRatio * (float)frame["kWa"];
                }

                if (frame["kWb"] != null)
                {
                    frame["kWb"] = ctRatio * ptRatio * (float)frame["kWb"];
                }

                if (frame["kWc"] != null)
                {
                    frame["kWc"] = ctRatio * ptRatio * (float)frame["kWc"];
                }

                if (frame["kWtot"] != null)
                {
                    frame["kWtot"] = ctRatio * ptRatio * (float)frame["kWtot"];
                }
            }
        }
    }
}
