using System;

namespace Nexus
{
    /// <summary>
    /// The Nexus timeout class.
    /// </summary>
    public class NexusTimeout : IDisposable
    {
        private Func<bool> _active;
        private float _totalSeconds;

        /// <summary>
        /// Initializes a new instance of the <see cref="NexusTimeout"/> class.
        /// </summary>
        /// <param name="active">Reads the caller's flag: timeouts are counted while it is <c>true</c>.</param>
        public NexusTimeout(Func<bool> active)
        {
            _active = active;
            // The static event keeps a reference to this instance until Dispose unsubscribes the
            // handler.
            Scheduler.OnNexusModbusTimeOut +=
                new NexusTimeoutEventHandler(Scheduler_OnNexusModbusTimeOut);
        }

        /// <summary>
        /// Handles the OnNexusModbusTimeOut event of the Scheduler.
        /// </summary>
        /// <param name="e">Nexus timeout event arguments.</param>
        private void Scheduler_OnNexusModbusTimeOut(NexusTimeOutEventArgs e)
        {
            if (_active() == true)
            {
                // Narrowed from double to float and added, e.g. timeouts of 2.5 s and 1.5 s give a
                // total of 4.0.
                _totalSeconds += Convert.ToSingle(e.TotalSeconds);
            }
        }

        /// <summary>
        /// The total seconds of time out errors while active.
        /// </summary>
        public float TotalSecondsWhileActive
        {
            get { return _totalSeconds; }
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // Only the total is cleared; the event subscription stays in place.
            _totalSeconds = 0;
        }

        #region IDisposable Members
        /// <summary>
        /// Releases all resources used by this <see cref="T:NexusTimeout"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases resources used by this <see cref="T:NexusTimeout"/>.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            // Free managed resources
            if (disposing == true)
            {
                // Unsubscribe from events
                Scheduler.OnNexusModbusTimeOut -=
                    new NexusTimeoutEventHandler(Scheduler_OnNexusModbusTimeOut);
            }
        }
        #endregion
    }
}
