/*
 * Delegate for callbacks that take only a NexusTimeOutEventArgs, with no sender, and return
 * nothing.
 */
namespace Nexus
{
    public delegate void NexusTimeoutEventHandler(NexusTimeOutEventArgs eventArgs);
}
