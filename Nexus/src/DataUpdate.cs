using System;
using System.Linq;

namespace Nexus
{
    /// <summary>
    /// Holds the summaries of the last heats so that remote clients can correct their values;
    /// a corrected summary is sent again to the DB writer.
    /// </summary>
    public class DataUpdate
    {
        private const int HeldSummaries = 10;

        private static readonly DataUpdate _instance = new DataUpdate();

        private readonly FixedSizedQueue<Frame> _summaries = new FixedSizedQueue<Frame>(HeldSummaries);
        private DBWriterEventHandler _dBWriterHandler;

        private DataUpdate()
        {
        }

        public static DataUpdate Instance => _instance;

        public void SetDBWriterHandler(DBWriterEventHandler handler)
        {
            _dBWriterHandler = handler;
        }

        /// <summary>
        /// Keeps the summary; the oldest one is dropped once more than ten are held.
        /// </summary>
        public void PushSummaryFrame(Frame frame)
        {
            _summaries.Enqueue(frame);
        }

        /// <summary>
        /// Applies the values of <paramref name="data"/> to the held summary of the heat and sends
        /// it again. The data is a heat summary in the XML that Helper.GenerateFrameFromXML reads,
        /// for example
        /// &lt;?xml version="1.0"?&gt;&lt;HeatSummary&gt;&lt;Frame&gt;&lt;Grade Type="String"&gt;A36&lt;/Grade&gt;&lt;/Frame&gt;&lt;/HeatSummary&gt;.
        /// Throws ArgumentException (a framework type, so a remote client can read its message) when
        /// the heat is not held, the data cannot be read or it names a variable the summary does not
        /// have; the summary is then left unchanged.
        /// </summary>
        public void SetValues(int heatNo, string data)
        {
            lock (this)
            {
                // The newest summary wins when a heat number was pushed twice.
                Frame summary = _summaries.LastOrDefault(frame => Convert.ToInt32(frame["HeatNumber"]) == heatNo);
                if (summary == null)
                {
                    throw new ArgumentException("Heat " + heatNo + " is not available for update.");
                }

                FrameContainer values = Helper.GenerateFrameFromXML(data);
                if (values == null)
                {
                    throw new ArgumentException("The update data of heat " + heatNo + " could not be read.");
                }

                Frame updated = (Frame) summary.Clone();
                foreach (string name in values.Frame.NameArray)
                {
                    updated[name] = values.Frame[name];
                }
                summary.ValueArray = updated.ValueArray;

                _dBWriterHandler((Frame) updated.Clone(), new DBEventArgs(FrameType.HeatSummary));
            }
        }

        /// <summary>
        /// Sends every held summary again and forgets them.
        /// </summary>
        public void FlushSummaryFrames()
        {
            lock (this)
            {
                while (_summaries.TryDequeue(out Frame summary))
                {
                    _dBWriterHandler(summary, new DBEventArgs(FrameType.HeatSummary));
                }
            }
        }
    }
}
