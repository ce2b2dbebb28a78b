/*
 * Detects the burner turning on or off from the frame's BurnerGas reading. Each ProcessEvent call
 * turns the reading into a change from the previous frame, keeps the last 15 changes in a queue
 * and compares their mean with the configured threshold. A mean above the threshold reports BrnOn
 * at once. Turning off needs a run of low frames, counted in _burnerLock, before BrnOff is
 * reported.
 */
using System;
using System.Collections;
using System.Globalization;
namespace Nexus
{
	public sealed class ExecuteEventBurner : ExecuteEvents
	{
		#region Member_Variables
		private const int queueSize = 15;
		private int _lastBurner;

		/// <summary>
		/// Holds per-frame BurnerGas changes as boxed floats; ProcessEvent keeps it at exactly
		/// queueSize entries and pads it with zeros after Clear.
		/// </summary>
		private Queue _burnerQueue;
		private float _lastBurnerValue;
		/// <summary>
		/// Counts consecutive frames whose mean change is at or below the threshold; any high frame
		/// and each reported edge set it back to 0.
		/// </summary>
		private int _burnerLock;
		private float _burnerGasThreshold;
		#endregion

		#region Construction_Methods
		public ExecuteEventBurner(DBWriterEventHandler dbWriterHandler, float burnerGasThreshold, bool systemIsAlert)
			: base(dbWriterHandler, systemIsAlert)
		{
            _lastBurnerValue = float.NaN;
            _lastBurner = 0;

			_burnerGasThreshold = burnerGasThreshold;

			_burnerQueue = new Queue();

			this.Reset();
		}
		#endregion

		#region Properties

		public override bool AutoReset
		{
			get { return false; }
		}
		public override bool ResetOnEOH
		{
			get { return true; }
		}
		#endregion

		#region Public_Methods
		/// <summary>
		/// Clears the change history and the low-frame count but keeps _lastBurner and
		/// _lastBurnerValue, so the next change is still measured from the previous reading.
		/// </summary>
		public override void Reset()
		{
			_burnerQueue.Clear();

            _burnerLock = 0;
		}

		public override string ProcessEvent(Frame frame)
		{
			if (frame == null)
				throw new ArgumentNullException("frame");

			string nxEvent = null;
            int currBurner = 0;

            // Padding before the enqueue and trimming after it keep the mean over 15 entries, so
            // Count is never zero at the division. On the first frame _lastBurnerValue is NaN, so
            // a zero change is queued.
            while(_burnerQueue.Count < queueSize)
                _burnerQueue.Enqueue(0.0f);
			float currBurnerValue = Convert.ToSingle(frame["BurnerGas"], CultureInfo.InvariantCulture);
			_burnerQueue.Enqueue(float.IsNaN(_lastBurnerValue) ? 0.0f : currBurnerValue - _lastBurnerValue);

			_lastBurnerValue = Convert.ToSingle(
				frame["BurnerGas"], CultureInfo.InvariantCulture);

			while (_burnerQueue.Count > queueSize)
				_burnerQueue.Dequeue();

            float avgBurnerValue = 0.0f;
            foreach (float f in _burnerQueue)
                avgBurnerValue += f;

			// Example: with threshold 0.5, changes summing to 9.0 give 9.0 / 15 = 0.6, so the
			// burner reads as on.
			if ((avgBurnerValue / _burnerQueue.Count) > _burnerGasThreshold)
            {
                currBurner = 1;
                _burnerLock = 0;
            }
            else
            {
                // currBurner is already 0 here; this branch only stops the count from climbing
                // past queueSize + 1.
                if (_burnerLock > queueSize)
                {
                    currBurner = 0;
                }
                else
                {
                    _burnerLock++;
                }
            }

			if (currBurner != _lastBurner && currBurner == 1)
            {
                nxEvent = "BrnOn";
                _lastBurner = currBurner;
                _burnerLock = 0;
            }
            else if (currBurner != _lastBurner && currBurner == 0 && _burnerLock > queueSize)
            {
                nxEvent = "BrnOff";
                _lastBurner = currBurner;
                _burnerLock = 0;
            }

            return nxEvent;
		}

		#endregion

		#region Private_Methods
		#endregion
	}
}
