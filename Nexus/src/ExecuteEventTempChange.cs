/*
 * Returns "Temp" whenever a frame's FinalTemp differs from the last non-null value seen.
 */
using System;
using System.Globalization;
namespace Nexus
{
    public sealed class ExecuteEventTempChange : ExecuteEvents
    {
        public ExecuteEventTempChange(DBWriterEventHandler dbWriterHandler, bool systemIsAlert)
            : base(dbWriterHandler, systemIsAlert)
        {
            // Starting at 0 means the first non-null temperature other than 0 produces an event.
            _lastTemp = 0;
        }
        public override bool AutoReset
        {
            get
            {
                return false;
            }
        }
        public override bool ResetOnEOH
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Nothing to clear, so the last temperature carries across Reset calls.
        /// </summary>
        public override void Reset()
        {
        }
        public override string ProcessEvent(Frame frame)
        {
            if (frame == null) throw new ArgumentNullException("frame");
            string result = null;

            object temp = frame["FinalTemp"];
            // Frames without a temperature leave _lastTemp unchanged and give no event.
            if (temp != null)
            {
                float ft = Convert.ToSingle(temp, CultureInfo.InvariantCulture);

                // Exact float comparison, so any difference at all counts as a change.
                if (_lastTemp != ft)
                {
                    result = "Temp";
                }
                _lastTemp = ft;
            }
            return result;
        }
        private float _lastTemp;
    }
}
