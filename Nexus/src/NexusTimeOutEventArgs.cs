using System;

namespace Nexus
{
    /// <summary>
    /// Nexus event arguments
    /// </summary>
    public class NexusTimeOutEventArgs : EventArgs
    {
        private double _totalSeconds;

        /// <summary>
        /// Gets or sets the total seconds.
        /// </summary>
        /// <value>The total seconds.</value>
        public double TotalSeconds
        {
            get { return _totalSeconds;  }
            set { _totalSeconds = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:NexusTimeOutEventArgs"/> class.
        /// </summary>
        /// <param name="totalSeconds">The total seconds.</param>
        public NexusTimeOutEventArgs(double totalSeconds)
        {
            // Stored as given with no range check, so zero or negative values reach the
            // NexusTimeout total unchanged.
            _totalSeconds = totalSeconds;
        }

    }
}
