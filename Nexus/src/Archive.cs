/*
 * Turns three parallel lists of names and types into TagMetaData records, and raises a frame-read
 * event off the caller's thread. FrameReadHelper is one lazily created instance whose
 * AlertFrameRead passes a Frame to a BackgroundWorker, whose DoWork raises OnFrameRead with the
 * frame wrapped in FrameReadHelperEventArgs. Only one notice runs at a time; a frame sent while
 * the worker is busy or still has cancellation pending is not delivered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Nexus
{
    /// <summary>
    /// The three lists are read at the same position, so each must hold at least as many items as
    /// _names; only references are kept, so later changes to the lists show through.
    /// </summary>
    internal class FrameEnumerator : System.Collections.IEnumerator
    {
        #region " Private Fields "

        private ArrayList _names = null;
        private ArrayList _InTypes = null;
        private ArrayList _OutTypes = null;
        /// <summary>
        /// Starts before the first item, so Current throws until MoveNext has returned true.
        /// </summary>
        private int _index = -1;

        #endregion

        #region " Constructors "

        public FrameEnumerator(ArrayList names,ArrayList inTypes, ArrayList outTypes)
        {
            _names = names;
            _InTypes = inTypes;
            _OutTypes = outTypes;
        }


        #endregion

        #region " Public Properties "

        public object Current
        {
            get
            {
                // Each read builds a new TagMetaData, so two reads at one position give distinct
                // objects.
                if (_index < 0 || _index >= _names.Count)
                    throw new System.InvalidOperationException("Index out of range");
                else
                    return new TagMetaData(_names[_index].ToString(), @"", _InTypes[_index].ToString(), _OutTypes[_index].ToString(), (float?)1, Transformation.None, null, null);
            }
        }

        #endregion

        #region " Public Methods "

        public bool MoveNext()
        {
            // With three names, calls move the index to 0, 1 and 2 and return true; at 2 the test
            // 2 >= 2 holds, so it returns false and the index stays on the last item.
            if (_index < -1 || _index >= _names.Count - 1)
                return false;
            else
            {
                _index++;
                return true;
            }
        }


        public void Reset()
        {
            _index = -1;
        }

        #endregion

    }

    internal class FrameEventArgs : EventArgs
    {
        private int _key;

        public FrameEventArgs(int key)
        {
            _key = key;
        }

        public int Key { get { return _key; } }
    }

    public class FrameReadHelper
    {

        // singleton
        private static FrameReadHelper _instance;

        /// <summary>
        /// Handlers run on the worker's thread, not on the thread that called AlertFrameRead.
        /// </summary>
        public event FrameReadEventHandler OnFrameRead;

        private System.ComponentModel.BackgroundWorker _alerter;

        /// <summary>
        /// Contructor
        /// </summary>
        private FrameReadHelper()
        {
            _alerter = new System.ComponentModel.BackgroundWorker();
            _alerter.WorkerSupportsCancellation = true;
            _alerter.DoWork += new System.ComponentModel.DoWorkEventHandler(Alerter_DoWork);


        }

        /// <summary>
        /// Any exception from the cast or a handler is swallowed, so it never reaches the caller,
        /// but handlers after a throwing one are skipped.
        /// </summary>
        private void Alerter_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                Frame f = (Frame)e.Argument;

                if (OnFrameRead != null)
                {
                    OnFrameRead(this, new FrameReadHelperEventArgs(f));

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Singleton pattern
        /// </summary>
        public static FrameReadHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Later reads return this same object, so all callers share one worker and one
                    // event.
                    _instance = new FrameReadHelper();
                }

                return _instance;

            }
        }

        /// <summary>
        /// Notify Frame Read Event on an asynchronous background thread.
        /// </summary>
        /// <param name="frame"></param>
        public void AlertFrameRead(Frame frame)
        {
            if(_alerter != null)
            {
                // A frame that arrives while a notice is running is not queued. This call only
                // requests cancellation, and the frame is dropped; the running worker is not
                // replaced, so listeners never run on two workers at once.
                if (_alerter.IsBusy)
                {

                    // attempt to cancel the current operation
                    _alerter.CancelAsync();


                }
                else
                {
                    // Not busy but still cancelling: the old worker is disposed and a fresh one is
                    // wired to the same handler; this call's frame is not run, and only a later
                    // call starts the new worker.
                    if (_alerter.CancellationPending == true)
                    {
                        // can not start the async process until the BackgroundWorker fires the 
                        // RunWorkerCompleted event that sets the BackgroundWorker.CancellationPending = false.

                        _alerter.Dispose();
                        _alerter = null;

                        _alerter = new System.ComponentModel.BackgroundWorker();
                        _alerter.WorkerSupportsCancellation = true;
                        _alerter.DoWork += new System.ComponentModel.DoWorkEventHandler(Alerter_DoWork);



                    }
                    else
                    {
                        // The frame becomes DoWork's argument, which Alerter_DoWork casts back to
                        // Frame.
                        _alerter.RunWorkerAsync(frame);
                    }

                }
            }
        }

    }

    public class FrameReadHelperEventArgs : EventArgs
    {

        public Frame ItemRead { get; }

        public FrameReadHelperEventArgs(Frame frame)
        {
            this.ItemRead = frame;
        }

    }
}
