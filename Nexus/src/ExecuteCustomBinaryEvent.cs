/*
 * Turns one user-defined binary signal, chosen by index, into ON/OFF events and an accumulated
 * on-time in minutes. The constructor derives the frame variable names and event ids from the
 * index. Each ProcessEvent call reads the state, updates the on-time through CalculateTimeOn and
 * CalculateElapsedTime, and writes it back to the frame. It returns an event id only when the
 * state differs from the previous call. Reset clears the on-time and the first-scan flag but not
 * the last state.
 */
using System;
using System.Globalization;
using System.Threading;

namespace Nexus
{
    /// <summary>
    /// An Arc event that will process a custom binary event.
    /// </summary>
    public sealed class ExecuteCustomBinaryEvent : ExecuteEvents
    {
        private int _index;
        private string _variableName;
        private string _variableTime;
        private string _eventON;
        private string _eventOFF;
        /// <summary>
        /// Seconds credited for the current scan. It is computed on every valid scan, even when
        /// Off, so that _lastTimeStamp stays current and an Off period is never credited once the
        /// state turns On.
        /// </summary>
        private float _elapsedSeconds;
        /// <summary>
        /// Set to now here, but the first scan after Reset does not use it; after that it holds
        /// each frame's timestamp.
        /// </summary>
        private DateTime _lastTimeStamp;
        private float _timeON;
        private bool _firstScan = true;
        /// <summary>
        /// Defaults to Off, so a first On scan after construction emits the ON event; Reset leaves
        /// it unchanged.
        /// </summary>
        private CustomBinaryEventStates _lastState;

        private enum CustomBinaryEventStates
        {
            Off = 0,
            On
        } ;

        /// <summary>
        /// Creates a new instance of the ExecuteCustomBinaryEvent class.
        /// </summary>
        /// <param name="dbWriterHandler">The thread callback handler.</param>
        /// <param name="index">The index in which the custom event is.</param>
        /// <param name="systemIsAlert">A system is in alert.</param>
        public ExecuteCustomBinaryEvent(DBWriterEventHandler dbWriterHandler, int index, bool systemIsAlert)
            : base(dbWriterHandler, systemIsAlert)
        {
            _lastTimeStamp = DateTime.UtcNow;
            _elapsedSeconds = 0;
            _timeON = 0;

            string id = index.ToString(CultureInfo.InvariantCulture);
            _index = index;
            _variableName = "UDFBinary" + id;
            _variableTime = _variableName + "OnTime";
            _eventON = "UDFB+" + id;
            _eventOFF = "UDFB-" + id;

            Reset();
        }

        /// <summary>
        /// Determines if the execute event automatically resets for each heat.
        /// </summary>
        public override bool AutoReset
        {
            get { return false; }
        }

        /// <summary>
        /// Determines if the execute event resets on a EOH.
        /// </summary>
        public override bool ResetOnEOH
        {
            get { return true; }
        }

        /// <summary>
        /// Resets the event to initial ready to run states.
        /// </summary>
        public override void Reset()
        {
            _firstScan = true;
            _timeON = 0;
        }

        /// <summary>
        /// The main event processing callback.
        /// </summary>
        /// <param name="frame">The current work frame.</param>
        public override string ProcessEvent(Frame frame)
        {
            if (frame == null)
            {
                throw new ArgumentNullException("frame");
            }
            string eventId = null;
            CustomBinaryEventStates state = CustomBinaryEventStates.Off;
            bool validScan = false;

            try
            {
                // The dedicated variable takes precedence over the packed word, and any non-zero
                // value counts as On.
                if (frame[_variableName] != null)
                {
                    validScan = true;

                    state = CustomBinaryEventStates.Off;
                    if (Convert.ToByte(frame[_variableName], CultureInfo.InvariantCulture) != 0)
                    {
                        state = CustomBinaryEventStates.On;
                    }
                }
                else if (frame["UDFBinaryEvents"] != null)
                {
                    validScan = true;
                    int transientEventValue = Convert.ToInt32(frame["UDFBinaryEvents"], CultureInfo.InvariantCulture);
                    // The index is 1-based: index 3 gives mask 1 << 2 = 4, so a packed value of 6
                    // (binary 110) means On and 9 (binary 1001) means Off.
                    int customEventBitMask = 1 << (_index - 1);

                    // If our custom event bit is set in the UdfBinaryEvents value, the extra rule ON condition is set.
                    if ((transientEventValue & customEventBitMask) == customEventBitMask)
                    {
                        state = CustomBinaryEventStates.On;
                    }
                    else
                    {
                        state = CustomBinaryEventStates.Off;
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception exc)
            {
                Diagnostic.Send(new DiagnosticMsg("ExecuteCustomBinaryEvent.ProcessEvent: " + exc.Message, exc));
            }

            // When neither variable is present, no time is accrued, no event is raised and null is
            // returned.
            if (validScan)
            {

                // Accumulated seconds are divided by 60, so the frame holds minutes.
                frame[_variableTime] = CalculateTimeOn(frame, state) / 60;

                if (state != _lastState)
                {
                    if (state == CustomBinaryEventStates.On)
                    {
                        eventId = _eventON;
                    }
                    else
                    {
                        eventId = _eventOFF;
                    }
                    _lastState = state;
                }
            }
            return eventId;
        }

        private float CalculateTimeOn(Frame frame, CustomBinaryEventStates state)
        {
            CalculateElapsedTime(frame, state);

            if (state == CustomBinaryEventStates.On)
            {
                _timeON += _elapsedSeconds;
            }
            return _timeON;
        }

        private void CalculateElapsedTime(Frame frame, CustomBinaryEventStates state)
        {
            DateTime now;
            now = frame.UtcDateTime;

            if (!_firstScan)
            {
                TimeSpan elapsedTime = now.Subtract(_lastTimeStamp);
                _elapsedSeconds = (float)elapsedTime.TotalSeconds;
            }
            else
            {
                // With no previous timestamp, an On first scan is credited one second and an Off
                // one is credited nothing.
                if (state == CustomBinaryEventStates.On)
                {
                    _elapsedSeconds = 1.0f;
                }
                else
                {
                    _elapsedSeconds = 0.0f;
                }
                _firstScan = false;
            }

            // A gap longer than ten minutes counts as a single second instead of the full gap.
            // Normal gaps count in full: frames 2 s apart while On add 2 s.
            if (_elapsedSeconds > 10.0f * 60.0f)
            {
                _elapsedSeconds = 1.0f;
            }
            _lastTimeStamp = frame.UtcDateTime;
        }
    }
}
