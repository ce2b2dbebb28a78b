/*
 * Tracks, for each of three phases, stretches in which a phase condition holds while the furnace
 * is on, counting every stretch that lasts over 2000 ms and summing its seconds. Process is called
 * once per frame with the on state. Without DigitArc, a phase is in the condition when its Press1
 * to Press3 value is at or below the threshold; with DigitArc, bits 8, 16 and 32 of
 * TripsAndAlarms_NCCAutolower are read instead. Both paths drive the same per-phase fields by ref,
 * and Active turns true once any phase has held for over 2000 ms. The time properties subtract the
 * timeout's TotalSecondsWhileActive from each total.
 */
using System;
using System.Globalization;

namespace Nexus
{
    public class ExecNCCharge : IDisposable
    {
        private float _NCCThreshold;                                // Maximum Secondary Electrode Pressure to Indicate NCD Lower Charge           
        /// <summary>
        /// Start time of each phase's current stretch, overwritten whenever a new stretch begins.
        /// </summary>
        private DateTime _NCCStartA;
        private DateTime _NCCStartB;
        private DateTime _NCCStartC;
        private bool _NCCIsActiveA;                                 // Tells us if we are in a Phase A, B, or C, NCD Lower
        private bool _NCCIsActiveB;
        private bool _NCCIsActiveC;
        private float _NCCLapseA;                                   // Tells the duration of each NCD Lower Charge Lapse for each phase
        private float _NCCLapseB;
        private float _NCCLapseC;
        private int _NCCCounterA;                                   // Creates a count of all the NCD Lower Charges
        private int _NCCCounterB;
        private int _NCCCounterC;
        /// <summary>
        /// Result of the latest Process: true while any phase has held the condition for more than
        /// 2000 ms.
        /// </summary>
        private bool _isActive = false;

        public ExecNCCharge(float threshold)
        {
            // A threshold of 0 or less disables the pressure path only; the DigitArc bit path
            // ignores it.
            _NCCThreshold = threshold;
            // The lambda captures this instance, so it sees the current _isActive value whenever
            // it is invoked.
            _nexusTimeout = new NexusTimeout(() => _isActive);
        }

        // Public Properties
        public float NCCCountA
        {
            get { return (_NCCCounterA); }
        }
        public float NCCCountB
        {
            get { return (_NCCCounterB); }
        }
        public float NCCCountC
        {
            get { return (_NCCCounterC); }
        }
        public float NCCTimeA
        {
            // Example: a lapse of 300 s with 60 s from the timeout gives (300 − 60) / 60 = 4
            // minutes. The result floors at 0, and the lapse includes only finished stretches.
            get { return ((Math.Max(0, _NCCLapseA - _nexusTimeout.TotalSecondsWhileActive)) / 60); }
        }
        public float NCCTimeB
        {
            get { return ((Math.Max(0, _NCCLapseB - _nexusTimeout.TotalSecondsWhileActive)) / 60); }
        }
        public float NCCTimeC
        {
            get { return ((Math.Max(0, _NCCLapseC - _nexusTimeout.TotalSecondsWhileActive)) / 60); }
        }

        private NexusTimeout _nexusTimeout;

        /// <summary>
        /// The start times are not cleared, because each is reassigned when its phase next enters a
        /// stretch.
        /// </summary>
        public void Reset()
        {
            _NCCIsActiveA = false;
            _NCCIsActiveB = false;
            _NCCIsActiveC = false;
            _NCCLapseA = 0.0f;
            _NCCLapseB = 0.0f;
            _NCCLapseC = 0.0f;
            _NCCCounterA = 0;
            _NCCCounterB = 0;
            _NCCCounterC = 0;
            _nexusTimeout.Reset();
            _isActive = false;
        }

        public bool Active
        {
            get { return _isActive; }
        }

        #region Process Cycle
        // Public Methods
        public void Process(bool isOn, Frame frame)
        {
            if (frame == null)
                throw new ArgumentNullException("frame");

            DateTime time = frame.UtcDateTime;
            if (DigitArcValidator.Instance.IsDigitArc)
            {
                bool resultA = false;
                bool resultB = false;
                bool resultC = false;
                // Bit 8 maps to phase A, 16 to B and 32 to C; for example, a value of 40 sets A
                // and C.
                int NCD = System.Convert.ToInt32(frame["TripsAndAlarms_NCCAutolower"], CultureInfo.InvariantCulture);
                resultA = ((NCD & 8) > 0);
                resultB = ((NCD & 16) > 0);
                resultC = ((NCD & 32) > 0);
                bool chargeA = PhaseInNCC_PX3(isOn, resultA, ref _NCCStartA, ref _NCCIsActiveA, ref _NCCCounterA, ref _NCCLapseA, time);
                bool chargeB = PhaseInNCC_PX3(isOn, resultB, ref _NCCStartB, ref _NCCIsActiveB, ref _NCCCounterB, ref _NCCLapseB, time);
                bool chargeC = PhaseInNCC_PX3(isOn, resultC, ref _NCCStartC, ref _NCCIsActiveC, ref _NCCCounterC, ref _NCCLapseC, time);

                _isActive = (chargeA || chargeB || chargeC);
            }
            else
            {
                bool result1 = PhaseInNCC(isOn, System.Convert.ToSingle(frame["Press1"], CultureInfo.InvariantCulture), ref _NCCStartA, ref _NCCIsActiveA, ref _NCCCounterA, ref _NCCLapseA, time);
                bool result2 = PhaseInNCC(isOn, System.Convert.ToSingle(frame["Press2"], CultureInfo.InvariantCulture), ref _NCCStartB, ref _NCCIsActiveB, ref _NCCCounterB, ref _NCCLapseB, time);
                bool result3 = PhaseInNCC(isOn, System.Convert.ToSingle(frame["Press3"], CultureInfo.InvariantCulture), ref _NCCStartC, ref _NCCIsActiveC, ref _NCCCounterC, ref _NCCLapseC, time);

                _isActive = (result1 || result2 || result3);
            }
        }

        /// <summary>
        /// Entering the condition records the start time. While it holds, the method returns true
        /// once more than 2000 ms have passed. On leaving, a stretch over 2000 ms adds 1 to the
        /// counter and its seconds to the lapse, while shorter ones are dropped. Example: from t =
        /// 0 to t = 5 s the counter rises by 1 and the lapse by 5.
        /// </summary>
        private bool PhaseInNCC(bool isOn, float Pressure, ref DateTime Started, ref bool PhaseActive, ref int PhaseCounter, ref float PhaseLapse, DateTime time)
        {
            bool result = false;
            // Returns before touching any state, so a stretch that was already open stays open.
            if (_NCCThreshold <= 0.0f)
            {
                return result;
            }

            if (Pressure <= _NCCThreshold & isOn == true)
            {
                if (PhaseActive == true)
                {
                    if ((time - Started).TotalMilliseconds > 2000)
                    {
                        result = true;
                    }
                }
                else
                {
                    PhaseActive = true;
                    Started = time;
                }
            }
            else
            {
                if (PhaseActive == true)
                {
                    TimeSpan differenceTimeSpan = time - Started;
                    if (differenceTimeSpan.TotalMilliseconds > 2000)
                    {
                        PhaseCounter = PhaseCounter + 1;
                        PhaseLapse = PhaseLapse + (float)differenceTimeSpan.TotalSeconds;
                    }
                    PhaseActive = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Same state machine as PhaseInNCC, driven by the decoded bit instead of a pressure
        /// threshold.
        /// </summary>
        private bool PhaseInNCC_PX3(bool isOn, bool isNCC, ref DateTime Started, ref bool PhaseActive, ref int PhaseCounter, ref float PhaseLapse, DateTime time)
        {
            bool result = false;

            if (isOn == true && isNCC == true)
            {
                if (PhaseActive == true)
                {
                    if ((time - Started).TotalMilliseconds > 2000)
                    {
                        result = true;
                    }
                }
                else
                {
                    PhaseActive = true;
                    Started = time;
                }
            }
            else
            {
                if (PhaseActive == true)
                {
                    TimeSpan differenceTimeSpan = time - Started;
                    if (differenceTimeSpan.TotalMilliseconds > 2000)
                    {
                        PhaseCounter = PhaseCounter + 1;
                        PhaseLapse = PhaseLapse + (float)differenceTimeSpan.TotalSeconds;
                    }
                    PhaseActive = false;
                }
            }

            return result;
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Disposes the NexusTimeout only on the explicit Dispose path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _nexusTimeout.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
