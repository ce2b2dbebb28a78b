namespace Nexus
{
    /// <summary>
    /// Collection of Energy Meter Types.
    /// </summary>
    public enum EnergyMeterType
    {
        /// <summary>
        /// Shark200
        /// </summary>
        Shark200 = 1,
        /// <summary>
        /// Shark100S
        /// </summary>
        Shark100S = 2,
        /// <summary>
        /// Nexus1250
        /// </summary>
        Nexus1250,
        /// <summary>
        /// PLC
        /// </summary>
        PLC,
        /// <summary>
        /// Nexus1450
        /// </summary>
        Nexus1450
    }
}
