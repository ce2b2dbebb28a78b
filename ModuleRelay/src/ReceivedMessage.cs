/*
 * Handler signature for raw byte-array messages, used by Client's MessageArrived event.
 */
namespace ModuleRelay
{
    public delegate void ReceivedMessage(byte[] message);
}
