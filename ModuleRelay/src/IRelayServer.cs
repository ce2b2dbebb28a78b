/*
 * Declares a single Send operation that takes a raw byte-array message.
 */
namespace ModuleRelay
{
    public interface IRelayServer
    {
        void Send(byte[] message);
    }
}
