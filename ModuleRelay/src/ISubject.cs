/*
 * Subject contract: sends byte messages, attaches an observer, and detaches without naming one.
 */
namespace ModuleRelay
{
    public interface ISubject
    {
        void Send(byte[] message);
        void Attach(IObserver observer);
        void Detach();
    }
}
