namespace Nexus
{
    /// <summary>
    /// Defines handler as a delegate that works like a pointer.
    /// </summary>
    public delegate void ExecuteEventHandler( IFrameArrange frameArrange );
}
