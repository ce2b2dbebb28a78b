/*
 * Returns the event code "Start" on the first frame after construction or Reset and null on every
 * frame after that.
 */
namespace Nexus
{
    public sealed class ExecuteEventStart : ExecuteEvents
    {
        public ExecuteEventStart(DBWriterEventHandler dbWriterHandler, bool systemIsAlert)
            : base(dbWriterHandler, systemIsAlert)
        {
            Reset();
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
        public override void Reset()
        {
            // ResetOnEOH is false, so only construction or an explicit Reset re-arms the one-time
            // code.
            _systemStarted = true;
        }
        public override string ProcessEvent(Frame frame)
        {
            string result = null;

            if (_systemStarted)
            {
                result = "Start";
                // Cleared so that later frames return null.
                _systemStarted = false;
            }
            return result;
        }
        private bool _systemStarted;
    }
}
