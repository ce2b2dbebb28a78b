using System.Collections.Generic;

namespace Nexus
{
    /// <summary>
    /// Process-wide holder of the active settings and of the calibration variable names.
    /// </summary>
    public class SharedSettings
    {
        public static SharedSettings Instance { get; } = new SharedSettings();

        private SharedSettings()
        {
        }

        public SettingsModel ActiveSettingsModel { get; set; } = new SettingsModel();

        public bool ModelLoaded { get; set; }

        public bool AutoScroll { get; set; } = true;

        /// <summary>
        /// Raw frame variables that ExecuteFactor buffers for calibration: the six calibrated
        /// phases plus the line-to-line voltages that the factors form shows raw.
        /// </summary>
        public List<string> FactorList { get; } = new List<string>
        {
            "Ia", "Ib", "Ic", "Vlna", "Vlnb", "Vlnc", "Vllab", "Vllbc", "Vllca"
        };

        /// <summary>
        /// Variables that calibration changes on a non-wye hookup: the currents and the totals
        /// scaled by them.
        /// </summary>
        public List<string> FactorVariableList { get; } = new List<string>
        {
            "Ia", "Ib", "Ic", "Iavg", "kWtot", "kVARtot", "kVAtot"
        };

        /// <summary>
        /// Variables that calibration changes on a wye hookup (hookup 0): currents, phase
        /// voltages and every per-phase and total power and energy value.
        /// </summary>
        public List<string> FactorVariableWyeList { get; } = new List<string>
        {
            "Ia", "Ib", "Ic", "Iavg", "Vlna", "Vlnb", "Vlnc", "Vlnavg",
            "kWa", "kWb", "kWc", "kWtot", "kVARa", "kVARb", "kVARc", "kVARtot",
            "kVAa", "kVAb", "kVAc", "kVAtot",
            "RWattHourA", "RWattHourB", "RWattHourC", "RWattHour",
            "DWattHourA", "DWattHourB", "DWattHourC", "DWattHour"
        };
    }
}
