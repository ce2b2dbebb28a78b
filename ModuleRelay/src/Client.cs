/*
 * Remotable observer whose Send passes each message to MessageArrived handlers, dropping it when
 * none subscribe.
 */
using System;

namespace ModuleRelay
{
    public class Client : MarshalByRefObject, IObserver
    {
        public event ReceivedMessage MessageArrived;

        public void Send(byte[] message)
        {
            MessageArrived?.Invoke(message);
        }
    }
}
