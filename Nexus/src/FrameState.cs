namespace Nexus
{
    /// <summary>
    /// Reader keys passed in FrameEventArgs; FrameArrange uses the key as the index of the
    /// reader's tag source.
    /// </summary>
    public static class FrameState
    {
        /// <summary>
        /// Key of the internal Modbus source: the fourth tag source (index 3) in
        /// ModelBuilder.BuildFrameArrange. The Scheduler uses 0 and the OPCReader 1.
        /// </summary>
        public const int Active = 3;
    }
}
