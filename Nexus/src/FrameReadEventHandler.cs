/*
 * Delegate for callbacks that receive a sender and a FrameReadHelperEventArgs and return nothing.
 */
namespace Nexus
{
    public delegate void FrameReadEventHandler(object sender, FrameReadHelperEventArgs args);
}
