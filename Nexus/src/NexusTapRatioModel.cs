namespace Nexus
{
    /// <summary>
    /// Tap positions of a furnace transformer; the value is the tap number.
    /// </summary>
    public enum NexusTapRatioModel
    {
        TAP_POSITION_B_MAIN = 1,
        TAP_POSITION_B_ALT,
        TAP_POSITION_A_MAIN,
        TAP_POSITION_A_ALT,
        TAP_POSITION_A_600V,
        TAP_POSITION_C_MAIN
    }
}
