namespace Nexus
{
    /// <summary>
    /// Defines handler as a delegate that works like a pointer.
    /// </summary>
    /// <param name="frame">Frame to be written.</param>
    /// <param name="e">The event arguments.</param>
    public delegate void DBWriterEventHandler(Frame frame, DBEventArgs e);
}
