/*
 * Merges the partial frames of several readers into one combined frame and publishes it. The
 * constructor lays each reader's tag models end to end, records where each reader's block starts,
 * and builds the combined frame from them. OnReadEvent, exposed through Handler, copies an
 * incoming reader frame into its block. When the reader key is zero, it also takes that frame's
 * timestamp and invokes the handler given to Initialize. Updates and CloneFrame both lock on this
 * object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Nexus
{
    /// <summary>
    /// An updated frame is published upon arrival of a frame with Index (Key) zero.
    /// </summary>
    public class FrameArrange : IFrameArrange
    {
        #region Fields

        /// <summary>
        /// Entry k is the slot offset of reader k's first tag in the combined frame.
        /// </summary>
        private ArrayList _indexTable;
        private Frame _frame;
#pragma warning disable CS0067 // The event 'FrameArrange._readerEvent' is never used
        private event ExecuteEventHandler _readerEvent;
#pragma warning restore CS0067 // The event 'FrameArrange._readerEvent' is never used
        private ExecuteEventHandler _handler;
        private ArrayList _frameModel;

        #endregion

        #region Constructor

        public FrameArrange(ArrayList tagModels)
        {
            if (tagModels == null)
            {
                throw new ArgumentNullException("tagModels");
            }

            _indexTable = new ArrayList();
            _frame = new Frame();
            _frameModel = new ArrayList();

            int reader = 0;
            foreach (IEnumerable source in tagModels)
            {
                // The block start is recorded before its tags are added, so readers with 3 and 2
                // tags get offsets 0 and 3 and fill slots 0 to 4. These offsets match frame slots
                // only while every tag name is distinct, because Frame.Add skips repeated names.
                _indexTable.Add(_frameModel.Count);
                foreach (object modelMeta in source)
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
            // Initialize must run before the first key-zero read, because OnReadEvent invokes
            // _handler directly.
            _readerEvent += _handler.Invoke;
        }

        public Frame CloneFrame()
        {
            Frame frame;
            lock (this)
            {
                // A handler invoked from OnReadEvent that calls back into this method re-enters
                // the same monitor on the same thread, which lock allows.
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
                FrameEventArgs frameEventArgs = e as FrameEventArgs;
                int offset = (int) _indexTable[frameEventArgs.Key];
                Frame readFrame = (Frame) sender;
                int position = 0;
                foreach (object value in readFrame.ValueArray)
                {
                    // Values are copied by position, so the reader frame's value order must match
                    // the order of that reader's tag models here.
                    _frame.ValueArray[offset + position] = value;
                    position++;
                }

                // Other keys only refresh their own block; publishing waits for key zero.
                if (frameEventArgs.Key == 0)
                {
                    _frame.DateTime = readFrame.DateTime;
                    _handler.Invoke(this);
                }
            }
        }
        public EventHandler Handler => OnReadEvent;

        #endregion
    }
}
