/*
 * Computes network-quality indicators for each scanned frame and publishes the longest network
 * delay. Evaluate is called once per frame. It measures the real gap since the previous frame,
 * adds to per-instance running totals and writes the derived NQ_ values back into the same frame.
 * It then calls NQLongestDelayProcess, which reports through Diagnostic.ChangeNqValue. Reset
 * clears the per-instance totals. The delay fields are static, so every instance shares them until
 * resetNQ clears them.
 */
using System;
using System.Globalization;

namespace Nexus
{
    public class NetworkDataQuality
    {
        /// <summary>
        /// Equals 1000/3600, so it turns a sum of kW times seconds into watt-hours: 3.6 kW over
        /// 1000 s gives 3600 × 0.2777… = 1000 Wh.
        /// </summary>
        private const double kWhToWattHourFactor = 0.2777777777777778;

        /// <summary>
        /// The nominal seconds per scan. The efficiency and energy ratios compare the real
        /// intervals against this value.
        /// </summary>
        private double _scanTime;

        // These variables are used to observe the longest delay from the control server
        public static double longestDelayControl;
        public static double longestDelayCurrent;
        public static double maxLD;
        public static DateTime maxLDDateTime;
        /// <summary>
        /// Counts Evaluate calls in which the longest delay has not changed. It sets the republish
        /// cadence in NQLongestDelayProcess.
        /// </summary>
        private int NQ_Watchdog;

        private int NQ_TotalSamples { get; set; }
        private double NQ_TotalScanTime { get; set; }
        private int NQ_TotalSamplesPowerOn { get; set; }
        private ulong NQ_MinRWattHour { get; set; }
        private ulong NQ_MaxRWattHour { get; set; }
        private DateTime NQ_PreviousDateTime { get; set; }
        private double NQ_ObservedkWTot { get; set; }
        private double NQ_CompensatedkWTot { get; set; }
        private double NQ_MaxScanTime { get; set; }

        public NetworkDataQuality(double scanTime)
        {
            Reset();
            _scanTime = scanTime;
        }

        ///<summary>
        ///Resets measurements in NQ constants
        ///</summary>   
        public void Reset()
        {
            NQ_TotalSamples = 0;
            NQ_TotalScanTime = 0.0;
            NQ_TotalSamplesPowerOn = 0;
            // Starts at the largest ulong so that the first meter reading replaces it through
            // Math.Min.
            NQ_MinRWattHour = 0xFFFFFFFFFFFFFFFF;
            NQ_MaxRWattHour = 0;
            // MinValue means no frame has been seen yet.
            NQ_PreviousDateTime = DateTime.MinValue;
            NQ_ObservedkWTot = 0;
            NQ_CompensatedkWTot = 0;
            NQ_MaxScanTime = 0.0;
        }

        ///<summary>
        ///Evaluates a given frame to determine success or failure of network quality
        ///</summary>
        ///<param name="f">Frame to be checked</param>
        ///<param name="isOn">State boolean value checking for furnace is on or off </param>
        public void Evaluate(ref Frame f, bool isOn)
        {
            try
            {
                // The first frame has no predecessor, so it is counted as a 1-second interval.
                double scanTime = 1.0;
                if (NQ_PreviousDateTime == DateTime.MinValue)
                {
                    NQ_PreviousDateTime = f.UtcDateTime;
                }
                else
                {
                    // Real seconds between frames. Frames stamped 10:00:00 and 10:00:03 give 3.0.
                    scanTime = (f.UtcDateTime - NQ_PreviousDateTime).TotalSeconds;
                }

                NQ_TotalScanTime += scanTime;
                NQ_TotalSamples++;
                if (isOn) NQ_TotalSamplesPowerOn++;
                NQ_MaxScanTime = Math.Max(NQ_MaxScanTime, scanTime);

                // MWH is shared by PX1 in mega-units (mega-Watt-hours). We require Watt units in MinRWattHour and MaxRWattHour per the calculation, multiply by 1,000,000 to use it.
                if (SharedSettings.Instance.ActiveSettingsModel.SystemIsPX1)
                {
                    NQ_MinRWattHour = Math.Min(Convert.ToUInt64(Convert.ToDouble(f["MWH"], CultureInfo.InvariantCulture) * 1000000), NQ_MinRWattHour);
                    NQ_MaxRWattHour = Math.Max(Convert.ToUInt64(Convert.ToDouble(f["MWH"], CultureInfo.InvariantCulture) * 1000000), NQ_MinRWattHour);
                }
                else
                {
                    NQ_MinRWattHour = Math.Min(Convert.ToUInt64(f["RWattHour"]), NQ_MinRWattHour);
                    NQ_MaxRWattHour = Math.Max(Convert.ToUInt64(f["RWattHour"]), NQ_MinRWattHour);
                }

                NQ_ObservedkWTot += Convert.ToDouble(f["kWtot"]);
                // Weights each kW reading by its actual interval, so a long gap counts for its
                // full length. ObservedkWTot instead assumes every sample spans _scanTime.
                NQ_CompensatedkWTot += Convert.ToDouble(f["kWtot"]) * scanTime;

                // put this into the scan
                f["NQ_TotalSamples"] = NQ_TotalSamples;
                f["NQ_AvgScanRate"] = NQ_TotalScanTime / Math.Max(NQ_TotalSamples, 1);
                // Compares energy from the summed kW with the range of the meter's energy
                // register, and yields 0 when that range is zero. With _scanTime 1 and
                // ObservedkWTot 3600: 0.2777… × 3600 = 1000 Wh, and a register range of 2000 Wh
                // gives 50.
                f["NQ_ObservedEnergyPercent"] = (NQ_MaxRWattHour == 0 && NQ_MinRWattHour == 0) || NQ_MaxRWattHour == NQ_MinRWattHour ? 0.0 : 100 * (kWhToWattHourFactor * NQ_ObservedkWTot * _scanTime) / (NQ_MaxRWattHour - NQ_MinRWattHour);
                f["NQ_EstimatedEnergyPercent"] = (NQ_MaxRWattHour == 0 && NQ_MinRWattHour == 0) || NQ_MaxRWattHour == NQ_MinRWattHour ? 0.0 : 100 * (kWhToWattHourFactor * NQ_CompensatedkWTot) / (NQ_MaxRWattHour - NQ_MinRWattHour);
                // Share of the expected samples that arrived. 100 samples at _scanTime 2 over 250
                // real seconds gives 100 × 200 / 250 = 80.
                f["NQ_NetworkEfficiency"] = 100 * (NQ_TotalSamples * _scanTime) / Math.Max(NQ_TotalScanTime, 1);
                // PwrOn is multiplied by 60 before it is compared with seconds of samples.
                // Math.Max with 1 keeps the divisor from being zero.
                double networkEfficiencyPowerOn = 100 * NQ_TotalSamplesPowerOn * _scanTime / Math.Max(Convert.ToDouble(f["PwrOn"]) * 60, 1);
                f["NQ_NetworkEfficiencyPowerOn"] = networkEfficiencyPowerOn;
                // Power-off time is the total real scan time minus the power-on seconds.
                double networkEfficiencyPowerOff = 100 * (NQ_TotalSamples - NQ_TotalSamplesPowerOn) * _scanTime / Math.Max(NQ_TotalScanTime - Convert.ToDouble(f["PwrOn"]) * 60, 1);
                f["NQ_NetworkEfficiencyPowerOff"] = networkEfficiencyPowerOff;
                // Difference of inverse efficiencies. On at 50 and off at 100 gives 100 × (2 − 1)
                // = 100. It is 0 if either efficiency is zero.
                f["NQ_NetworkEffectByEAF"] = networkEfficiencyPowerOn == 0 || networkEfficiencyPowerOff == 0 ? 0.0 : 100 * (100 / networkEfficiencyPowerOn - 100 / networkEfficiencyPowerOff);
                f["NQ_LongestNetworkDelay"] = NQ_MaxScanTime - _scanTime;
                // Updated only after every indicator is computed, so the next frame measures its
                // gap from this one.
                NQ_PreviousDateTime = f.UtcDateTime;

                longestDelayCurrent = (double)f["NQ_LongestNetworkDelay"];
                maxLDDateTime = f.DateTime;
                // Passes the real interval of this frame, not the nominal one.
                NQLongestDelayProcess(longestDelayCurrent, maxLDDateTime, scanTime);

            }
            catch (Exception ex)
            {
                // Any exception, for example from converting a frame value, is reported here and
                // not rethrown. Values already written to the frame stay there.
                Diagnostic.Send(new DiagnosticMsg("Unable to evaluate network quality indicators. " + ex.Message, ex));
            }
        }

        ///<summary>
        ///Sends received longest delay value for LongestDelayCurrent to Server
        ///</summary>
        /// <param name="maxLDDateTime">The scan timestamp from the longest delay</param>
        /// <param name="sampleScanRate">The scan time</param>
        /// <param name="longestDelayValue">The longest delay scan</param>   
        public void NQLongestDelayProcess(double longestDelayValue, DateTime maxLDDateTime, double sampleScanRate)
        {
            // Cadence for republishing a value that has not changed.
            int control = 5;
            // Current Longest Delay information
            if (longestDelayControl != longestDelayValue)
            {
                // Publishes at once whenever the delay differs from the last value published.
                longestDelayControl = longestDelayValue;
                Diagnostic.ChangeNqValue("LongestDelayCurrent", longestDelayValue.ToString());
            }
            else
            {
                // With an unchanged value the counter steps: at 5 the value is republished with "
                // *", and at 10 it is republished plain and the counter returns to 0.
                NQ_Watchdog++;
                if (NQ_Watchdog % (control * 2) == 0)
                {
                    Diagnostic.ChangeNqValue("LongestDelayCurrent", longestDelayValue.ToString());
                    NQ_Watchdog = 0;
                }
                else if (NQ_Watchdog % (control) == 0)
                {
                    Diagnostic.ChangeNqValue("LongestDelayCurrent", longestDelayValue.ToString() + " *");
                }
            }

            // Max Longest Delay information
            if (maxLD < longestDelayValue)
            {
                // maxLD only rises. It goes back down only through resetNQ.
                maxLD = longestDelayValue;
                Diagnostic.ChangeNqValue("LongestDelayMax", maxLD.ToString());
                Diagnostic.ChangeNqValue("LongestDelayMaxTimestamp", maxLDDateTime.ToString());

            }

            //Scan time Sent to server
            Diagnostic.ChangeNqValue("GeneralScanTime", sampleScanRate.ToString("N2"));
        }

        ///<summary>
        ///Resets longestDelay to 0, when the Network Quality control is deactivated
        ///</summary>   
        public static void resetNQ()
        {
            // Clears only the shared static delay values. Instance counters and NQ_Watchdog are
            // left as they are.
            longestDelayControl = 0;
            maxLD = 0;
        }
    }
}
