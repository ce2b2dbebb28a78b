namespace Nexus
{
    /// <summary>
    /// Called at the end of a heat, once its state has been cleared.
    /// </summary>
    public delegate void ReadyForShutDownEventHandler();
}
