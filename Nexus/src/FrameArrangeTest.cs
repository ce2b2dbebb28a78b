/*
 * Keeps one combined frame built from the tag models of all readers and publishes it after
 * updating it by name from each incoming frame. The constructor flattens all tag models into that
 * frame. OnReadEvent, exposed through Handler, runs under a lock on this object, as does
 * CloneFrame. It copies the names both frames share, takes the incoming frame's timestamp and
 * invokes the handler given to Initialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

namespace Nexus
{
    /// <summary>
    /// An updated frame is published upon arrival of every frame, copying the values by name.
    /// </summary>
    public class FrameArrangeTest : IFrameArrange
    {
        #region Fields

        private Frame _frame;
#pragma warning disable CS0067 // The event 'FrameArrangeTest._readerEvent' is never used
        private event ExecuteEventHandler _readerEvent;
#pragma warning restore CS0067 // The event 'FrameArrangeTest._readerEvent' is never used
        private ExecuteEventHandler _handler;
        private ArrayList _frameModel;

        #endregion

        #region Constructor

        public FrameArrangeTest(ArrayList tagModels)
        {
            if (tagModels == null)
            {
                throw new ArgumentNullException("tagModels");
            }

            _frame = new Frame();
            _frameModel = new ArrayList();

            int reader = 0;
            foreach (object source in tagModels)
            {
                // Each source must be enumerable or this cast throws InvalidCastException; a
                // MatcherTag contributes a clone of its TagMetaData.
                foreach (object modelMeta in (IEnumerable) source)
                {
                    if (modelMeta is TagMetaData)
                    {
                        _frameModel.Add(((TagMetaData) modelMeta).Clone());
                    }
                    else if (modelMeta is MatcherTag)
                    {
                        _frameModel.Add(((MatcherTag)modelMeta).TagMetaData.Clone());
                    }
                    else
                    {
                        throw new NexusException("Internal Error, an Invalid model was added.");
                    }
                }
                reader++;
            }
            _frame.Add(_frameModel);
        }

        #endregion

        #region Public Methods

        public ArrayList VariableArray => _frameModel;
        public void Initialize(ExecuteEventHandler handler)
        {
            _handler = handler;
            // Initialize must run before any read event, because OnReadEvent invokes _handler
            // without a null check.
            _readerEvent += handler.Invoke;
        }

        public Frame CloneFrame()
        {
            Frame frame;
            lock (this)
            {
                frame = (Frame) _frame.Clone();
            }
            return frame;
        }

        /// <summary>
        /// This event is called when a frame arrives.  Under normal
        /// operation the updated frame is send to the calculation
        /// engine for additional processing.  This method is called by
        /// all frame producers (e.g. FrameReader or FrameEmulator).
        /// </summary>
        /// <param name="sender">The Frame to update.</param>
        /// <param name="e">FrameEventArgs: TagKey and FrameIndex</param>
        private void OnReadEvent(object sender, EventArgs e)
        {
            lock (this)
            {
                Frame readFrame = (Frame) sender;
                foreach (string name in readFrame.NameArray)
                {
                    // These three names are never copied from an incoming frame, so the combined
                    // frame keeps whatever value it already holds for them.
                    if (name != "TimeLogged" && name != "RoofClosed" && name != "VT_DelayedStirringStationLeaveTemperature")
                    {
                        try
                        {
                            object value = readFrame[name];
                            if (value is DBNull)
                            {
                                value = null;
                            }

                            // Names the combined frame does not contain are ignored, and a DBNull
                            // arrives here already turned into null.
                            if (_frame.NameArray.Contains(name))
                            {
                                _frame[name] = value;
                            }
                        }
                        catch (ThreadInterruptedException)
                        {
                            // ThreadInterruptedException is passed on; any other exception while
                            // copying one name is ignored, and the loop goes on to the next name.
                            throw;
                        }
                        catch
                        {
                        }
                    }
                }

                // Unlike FrameArrange, publishing follows each incoming frame rather than only key
                // zero, and the timestamp is overwritten each time.
                _frame.DateTime = readFrame.DateTime;
                _handler.Invoke(this);
            }
        }
        public EventHandler Handler => OnReadEvent;

        #endregion
    }
}
