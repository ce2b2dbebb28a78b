/*
 * Frames are written on a background thread, producer-consumer style. Handler queues each frame
 * with its type under a lock and signals an auto-reset event. One named worker thread, created by
 * Start, waits on that event, drains the queue and passes each container to every saver in the
 * order AddSaver added them. Initialize, Start and Stop call the method of the same name on each
 * saver in list order. Stop interrupts the worker until it has ended, and only then stops the
 * savers. A saver that throws is reported as a critical diagnostic and does not stop the loop.
 */
using System;
using System.Collections;
using System.Threading;

namespace Nexus
{
    /// <summary>
    /// Queues the frames raised through Handler and hands each one, on a worker thread, to every
    /// saver in the order they were added.
    /// </summary>
    public class DBWriter
    {
        /// <summary>
        /// Auto-reset, so one Set releases one WaitOne. A Set that arrives while the worker is
        /// draining leaves the event signalled, so the next wait returns at once, possibly to an
        /// empty queue.
        /// </summary>
        private AutoResetEvent _event;
        private Thread _thread;
        /// <summary>
        /// The worker enumerates this list without a lock. Adding a saver while a frame is being
        /// written can therefore make that enumeration throw.
        /// </summary>
        private ArrayList _saverList;
        private Queue _queue;

        public DBWriter()
        {
            _event = new AutoResetEvent(false);
            _saverList = new ArrayList();
            _queue = new Queue();
        }

        public void AddSaver(IFrameSaver saver)
        {
            _saverList.Add(saver);
        }

        public void Initialize()
        {
            foreach (IFrameSaver saver in _saverList)
            {
                saver.Initialize();
            }
        }

        public DBWriterEventHandler Handler => OnDBWrite;

        private void OnDBWrite(Frame frame, DBEventArgs e)
        {
            lock (this)
            {
                // The frame is only queued here, so the calling thread never waits for a saver.
                _queue.Enqueue(new FrameContainer(frame, e.FrameType));
            }
            _event.Set();
        }

        private void WriteThread()
        {
            bool execute = true;
            var messageHandler = new MsgHandler();
            while (execute)
            {
                try
                {
                    while (true)
                    {
                        messageHandler.SendMessages();
                        _event.WaitOne();
                        // Count is read outside the lock. Only this thread dequeues, so a nonzero
                        // count still holds when Dequeue runs.
                        while (_queue.Count > 0)
                        {
                            FrameContainer container;
                            lock (this)
                            {
                                container = (FrameContainer) _queue.Dequeue();
                            }
                            // A saver that fails does not keep the container from the savers
                            // after it.
                            foreach (IFrameSaver saver in _saverList)
                            {
                                try
                                {
                                    saver.Save(container);
                                }
                                catch (ThreadInterruptedException)
                                {
                                    // Rethrown so that an interrupt from Stop ends the loop
                                    // instead of being logged as a saver failure.
                                    throw;
                                }
                                catch (Exception exception)
                                {
                                    messageHandler.Send(new DiagnosticMsg(MsgType.Critical, "DBWriter (" +
                                        saver.GetType().Name + "): " + exception.Message, exception));
                                }
                            }
                        }
                    }
                }
                catch (ThreadInterruptedException)
                {
                    // Stop's interrupt lands here, whether the worker was waiting in WaitOne or
                    // was inside a saver. Frames still in the queue are left unsaved.
                    execute = false;
                }
                catch (Exception exception)
                {
                    // Any other error is reported as fatal. The outer loop then goes back into the
                    // inner loop, so the thread keeps running.
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Fatal, "UNHANDLED EXCEPTION in DBWriter: " + exception.Source + "("
                        + exception.Message + ")", exception));
                }
            }
        }

        /// <summary>
        /// Starts the savers, then the thread that hands them the queued frames.
        /// </summary>
        public void Start()
        {
            // Start works once until Stop clears the thread; a second call before that throws.
            if (_thread != null)
            {
                throw new NexusException("Thread already started.");
            }
            foreach (IFrameSaver saver in _saverList)
            {
                saver.Start();
            }
            _thread = new Thread(WriteThread);
            _thread.Name = "DB writer";
            _thread.Start();
        }

        /// <summary>
        /// Stops the thread, repeating the interrupt until it has ended, then the savers.
        /// </summary>
        public void Stop()
        {
            if (_thread != null)
            {
                _thread.Interrupt();
                // Each Join waits up to ten seconds and the thread is interrupted again after
                // every timeout. Stop therefore does not return until the worker has ended.
                while (!_thread.Join(10000))
                {
                    _thread.Interrupt();
                }
                _thread = null;
                // The savers are stopped only after the worker has ended, so no Save call overlaps
                // a saver's Stop.
                foreach (IFrameSaver saver in _saverList)
                {
                    saver.Stop();
                }
            }
        }
    }
}
