namespace Nexus
{
    /// <summary>
    /// Notification point of the electrode clamp events. Nothing in this program attaches to it:
    /// a clamp event reaches the other modules through MessageManager.Send, which ExecuteElectrodes
    /// calls right after Notify(byte[]) with the same table, so neither call has anything to
    /// deliver.
    /// </summary>
    public static class ElectrodeServer
    {
        /// <summary>
        /// Called once per frame before the clamps are read; it carries no data.
        /// </summary>
        public static void Notify()
        {
        }

        /// <summary>
        /// Called with the FrameHandler-serialized table of a finished clamp period.
        /// </summary>
        public static void Notify(byte[] message)
        {
        }
    }
}
