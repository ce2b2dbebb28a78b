namespace Nexus
{
    /// <summary>
    /// Enumerates the frame type.  Currently supports Sample, HeatSummary, HeatEvent or HeatStage types.
    /// </summary>
    public enum FrameType
    {
        /// <summary>
        /// Indicates the frame should be processed as Sample data.
        /// </summary>
        Sample, HeatSummary, HeatEvent, HeatStage
    }
}
