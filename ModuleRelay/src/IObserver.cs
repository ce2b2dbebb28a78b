/*
 * Contract for receivers that accept a raw byte-array message through Send.
 */
namespace ModuleRelay
{
    public interface IObserver
    {
        void Send(byte[] message);
    }
}
