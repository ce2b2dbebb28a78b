using System;
using System.Collections.Generic;
using System.IO;
using System.Messaging;
using System.Threading;
using MessageCore;
using ModuleRelay;

namespace Nexus
{
    /// <summary>
    /// Sends tables to the other modules: to the MessageRelay queue that the mail relay zips, and
    /// to the observers attached through the Remoting object of this class. The observer list is
    /// static, so every instance Remoting creates shares it.
    /// </summary>
    public class MessageManager : MarshalByRefObject, ISubject
    {
        private static readonly List<IObserver> _observers = new List<IObserver>();
        private static readonly object _queueLock = new object();
        private static MessageQueue _queue;

        /// <summary>
        /// Serializes the table with FrameHandler, puts it on the MessageRelay queue when mail
        /// relay is enabled, and hands it to the attached observers.
        /// </summary>
        public static void Send(Table table)
        {
            byte[] message = FrameHandler.Serialize(table);
            if (SharedSettings.Instance.ActiveSettingsModel.MailDataSentEnabled)
            {
                SendToRelayQueue(message);
            }
            Forward(message);
        }

        /// <summary>
        /// Hands the message to every attached observer; an observer that fails is detached.
        /// </summary>
        public void Send(byte[] message)
        {
            Forward(message);
        }

        public void Attach(IObserver observer)
        {
            lock (_observers)
            {
                _observers.Add(observer);
            }
        }

        /// <summary>
        /// Removes the observer attached last.
        /// </summary>
        public void Detach()
        {
            lock (_observers)
            {
                if (_observers.Count > 0)
                {
                    _observers.RemoveAt(_observers.Count - 1);
                }
            }
        }

        private static void Forward(byte[] message)
        {
            IObserver[] observers;
            lock (_observers)
            {
                observers = _observers.ToArray();
            }
            foreach (IObserver observer in observers)
            {
                try
                {
                    observer.Send(message);
                }
                catch (ThreadInterruptedException)
                {
                    throw;
                }
                catch (Exception)
                {
                    lock (_observers)
                    {
                        _observers.RemoveAll(o => ReferenceEquals(o, observer));
                    }
                }
            }
        }

        private static void SendToRelayQueue(byte[] message)
        {
            lock (_queueLock)
            {
                try
                {
                    if (_queue == null)
                    {
                        string path = string.Format(@".\Private$\MessageRelay{0}", SharedSettings.Instance.ActiveSettingsModel.InstanceNumber);
                        _queue = MessageQueue.Exists(path) ? new MessageQueue(path) : MessageQueue.Create(path);
                    }
                    using (Message mqMessage = new Message())
                    {
                        mqMessage.BodyStream = new MemoryStream(message);
                        _queue.Send(mqMessage);
                    }
                }
                catch (ThreadInterruptedException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // The queue is opened again on the next message.
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "MessageManager: MessageRelay queue failure: " + ex.Message, ex));
                    _queue = null;
                }
            }
        }
    }
}
