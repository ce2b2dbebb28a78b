/*
 * Base for event detectors that turn a per-frame event code into a heat-event row. The constructor
 * builds a template frame of event tags. Execute asks the subclass's ProcessEvent for a code; if a
 * code comes back, it clones the template, fills it from the source frame and passes it to the
 * writer handler. Subclasses also say whether to Reset after each event (AutoReset) and at end of
 * heat (ResetOnEOH).
 */
using System;
using System.Collections;
using System.Globalization;
namespace Nexus
{
    public abstract class ExecuteEvents : IExecute
    {
        protected ExecuteEvents(DBWriterEventHandler dbWriterHandler, bool systemIsAlert)
        {
            _dbWriterHandler = dbWriterHandler;
            Initialize();
            _systemIsAlert = systemIsAlert;
        }
        public void Execute(Frame frame)
        {
            // Returns before the null check, so a null frame is ignored in alert mode rather than
            // throwing.
            if (_systemIsAlert) return;
            if (frame == null) throw new ArgumentNullException("frame");
            string eventCode = ProcessEvent(frame);
            if (!StringHelper.IsNullOrEmpty(eventCode))
            {
                // Cloned so each event starts from the template's tag layout without changing the
                // shared template.
                Frame eventFrame = (Frame)_evtFrame.Clone();

                eventFrame.DateTime = frame.DateTime;

                eventFrame["EventCode"] = eventCode;
                // TimeDetected is the source frame's DateTime copied just above.
                eventFrame["TimeDetected"] = eventFrame.DateTime;

                // Convert.ToByte throws OverflowException for tap values outside 0–255.
                eventFrame["FurnaceTap"] = Convert.ToByte(frame["FurnaceTap"], CultureInfo.InvariantCulture);
                eventFrame["ReactorTap"] = Convert.ToByte(frame["ReactorTap"], CultureInfo.InvariantCulture);
                eventFrame["SubstationTap"] = Convert.ToByte(frame["SubstationTap"], CultureInfo.InvariantCulture);

                eventFrame["PwrOn"] = frame["PwrOn"];
                eventFrame["MWH"] = frame["MWH"];
                // AvgMW = MWH × 60 / PwrOn, e.g. MWH 10 with PwrOn 30 gives 20; PwrOn 0 stores
                // null instead of dividing.
                if (Convert.ToSingle(eventFrame["PwrOn"], CultureInfo.InvariantCulture) != 0)
                    eventFrame["AvgMW"] = Convert.ToSingle(eventFrame["MWH"], CultureInfo.InvariantCulture) * 60 / Convert.ToSingle(eventFrame["PwrOn"], CultureInfo.InvariantCulture);
                else
                    eventFrame["AvgMW"] = null;

                eventFrame["I2T"] = frame["I2T"];
                eventFrame["Temperature"] = frame["FinalTemp"];

                // Without a handler the event row is built and then dropped.
                if (_dbWriterHandler != null) _dbWriterHandler(eventFrame, new DBEventArgs(FrameType.HeatEvent));
                // Reset runs only after an event is emitted and only if the subclass asks for it.
                if (AutoReset) Reset();
            }
        }
        /// <summary>
        /// Declares the eleven event columns; Execute fills every column except HeatId.
        /// </summary>
        private void Initialize()
        {
            ArrayList eventTags = new ArrayList();
            eventTags.Add(new TagMetaData("HeatId", "HeatId", "System.Int32", null, 1));
            eventTags.Add(new TagMetaData("EventCode", "EventCode", "System.String", null, 1));
            eventTags.Add(new TagMetaData("TimeDetected", "TimeDetected", "System.DateTime", null, 1));
            eventTags.Add(new TagMetaData("FurnaceTap", "FurnaceTap", "System.Byte", null, 1));
            eventTags.Add(new TagMetaData("ReactorTap", "ReactorTap", "System.Byte", null, 1));
            eventTags.Add(new TagMetaData("SubstationTap", "SubstationTap", "System.Byte", null, 1));
            eventTags.Add(new TagMetaData("PwrOn", "PwrOn", "System.Single", null, 1));
            eventTags.Add(new TagMetaData("MWH", "MWH", "System.Single", null, 1));
            eventTags.Add(new TagMetaData("AvgMW", "AvgMW", "System.Single", null, 1));
            eventTags.Add(new TagMetaData("I2T", "I2T", "System.Single", null, 1));
            eventTags.Add(new TagMetaData("Temperature", "Temperature", "System.Single", null, 1));
            _evtFrame = new Frame();
            _evtFrame.Add(eventTags);
        }
        public abstract string ProcessEvent(Frame frame);
        public abstract void Reset();
        public abstract bool AutoReset { get; }
        public abstract bool ResetOnEOH { get; }
        private Frame _evtFrame;
        private DBWriterEventHandler _dbWriterHandler;
        private bool _systemIsAlert = false;
    }
}
