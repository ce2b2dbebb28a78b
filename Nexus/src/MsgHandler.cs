using System;
using System.Collections;

namespace Nexus
{
    /// <summary>
    /// A utility class to pass Diagnostic messages across threads.
    /// </summary>
    public class MsgHandler
    {
        /// <summary>
        /// Messages are queued until SendMessages runs and then reach Diagnostic in arrival order.
        /// </summary>
        private Queue _queue;

        public MsgHandler()
        {
            _queue = new Queue();
        }

        ///<summary>
        ///Queues a diagnostic message to be sent later
        ///</summary>
        ///<param name="msg">DiagnosticMsg object to be sent</param>
        public void Send(DiagnosticMsg msg)
        {
            // The queue holds at most 11 messages. Later ones are dropped until SendMessages
            // drains it.
            if (_queue.Count <= 10)
            {
                _queue.Enqueue(msg);
            }
        }
        
        ///<summary>
        ///Sends diagnostic messages to Diagnostic
        ///</summary>
        public void SendMessages()
        {
            while (_queue.Count > 0)
            {
                DiagnosticMsg msg = (DiagnosticMsg)_queue.Dequeue();
                Diagnostic.Send(msg);
            }
        }
    }
}
