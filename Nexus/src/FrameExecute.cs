/*
 * Separates frame publishing from frame processing with a queue. Handler, called with a frame
 * arranger, enqueues a clone of its combined frame under a lock on this object and signals an
 * auto-reset event. The worker thread created by Start waits on that event and drains the queue.
 * It runs each frame through the registered executors in list order, then pushes it to the server
 * instance. Stop interrupts the worker until it exits, and Dispose closes the event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Nexus
{
    /// <summary>
    /// Queues published frames and runs them through the registered executors on a worker thread.
    /// </summary>
    public class FrameExecute : IDisposable
    {
        #region Fields
        private AutoResetEvent _event;
        private Thread _thread;
        private ArrayList _executeList;
        private Queue _queue;
        #endregion

        #region Constructor

        public FrameExecute()
        {
            _event = new AutoResetEvent(false);
            _executeList = new ArrayList();
            _queue = new Queue();
        }
        public void Add(IExecute executor)
        {
            _executeList.Add(executor);
        }

        public void Remove(IExecute executor)
        {
            _executeList.Remove(executor);
        }

        public void Clear()
        {
            _executeList.Clear();
        }

        public ExecuteEventHandler Handler => OnFrameExecute;

        private void OnFrameExecute(IFrameArrange frameArrange)
        {
            lock (this)
            {
                // The check runs before enqueuing, so the queue can reach 5001 frames. Beyond
                // that, the frame is not queued and the exception goes back to the caller that
                // published it.
                if (_queue.Count <= 5000)
                {
                    // Cloning gives the queue its own containers, so later updates by the arranger
                    // do not change the slots of a frame already queued.
                    _queue.Enqueue(frameArrange.CloneFrame());
                }
                else
                {
                    throw new NexusException("FrameExecute: Queue is full, Dropping a packet.");
                }
            }
            // Set releases one wait; several Sets before the worker wakes count as one, which the
            // draining loop below covers.
            _event.Set();
        }

        private void ExecuteThread()
        {
            bool execute = true;
            var messageHandler = new MsgHandler();
            while (execute)
            {
                try
                {
                    while(true)
                    {
                        // Holds the name of the executor that is running so an error message can
                        // say which one failed; it stays empty if the failure comes before any
                        // executor.
                        var currentBlock = "";
                        try
                        {
                            // SendMessages runs once per cycle, before the worker blocks again.
                            messageHandler.SendMessages();
                            _event.WaitOne();
                            while (_queue.Count > 0)
                            {
                                Frame frame;
                                lock (this)
                                {
                                    frame = (Frame) _queue.Dequeue();
                                }
                                foreach (IExecute executor in _executeList)
                                {
                                    currentBlock = executor.GetType().Name;
                                    executor.Execute(frame);
                                }
                                // A frame is pushed only after all executors have run on it
                                // without throwing. An exception skips the push, and frames still
                                // queued wait for the next signal.
                                Server.Instance.PushFrame(frame);
                            }
                        }
                        catch (NexusException nexusException)
                        {
                            // Caught errors are reported as critical and the inner loop goes back
                            // to waiting.
                            messageHandler.Send(new DiagnosticMsg(
                                MsgType.Critical, "FrameExecute: " + nexusException.Message, nexusException));
                        }
                        catch (ThreadInterruptedException)
                        {
                            // Rethrown to the outer handler, which ends both loops;
                            // Thread.Interrupt raises it once the worker blocks in WaitOne.
                            throw;
                        }
                        catch (Exception exception)
                        {
                            messageHandler.Send(new DiagnosticMsg(MsgType.Critical, "FrameExecute (" + currentBlock+
                                "): Internal error (" + exception.Message + "). Please contact Technical Support.", exception));
                        }
                    }
                }
                catch (ThreadInterruptedException)
                {
                    execute = false;
                }
                catch (Exception exception)
                {
                    // Any other exception escaping the inner loop is reported as fatal, and the
                    // outer loop starts it again.
                    Diagnostic.Send(new DiagnosticMsg(MsgType.Fatal, "UNHANDLED EXCEPTION in FrameExecute: " + exception.Source + "("
                        + exception.Message + ")", exception));
                }
            }
        }

        /// <summary>
        /// Starts a looping thread to execute the queued frames.
        /// </summary>
        public void Start()
        {
            if (_thread != null)
            {
                // Only one worker runs per instance; after Stop clears _thread, Start may be
                // called again.
                throw new NexusException("Thread already started.");
            }
            _thread = new Thread(ExecuteThread);
            _thread.Name = "Frame execution";
            _thread.Start();
        }

        /// <summary>
        /// Stops the thread.
        /// </summary>
        public void Stop()
        {
            if (_thread != null)
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Stopping Calculation Engine.", null));
                _thread.Interrupt();
                // Join waits up to ten seconds at a time, and the worker is interrupted again
                // after each timeout until it ends.
                while (!_thread.Join(10000))
                {
                    _thread.Interrupt();
                }
                Diagnostic.Send(new DiagnosticMsg(MsgType.Informative, "Calculation Engine Stopped.", null));
                _thread = null;
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Dispose of all resources not handled by the garbage collector.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Reviewed. Suppression is OK here.")]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of only managed resources.  Finalizer calls this method by passing false.
        /// </summary>
        /// <param name="disposing">Indicates if the garbage collector is running.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Get rid of managed resources.
                if (_event != null)
                {
                    // Only the wake event is released here.
                    _event.Close();
                    _event = null;
                }
            }
        }
        #endregion
    }
}
