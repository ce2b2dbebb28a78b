/*
 * Watches how fast LanceO2 changes. Each frame's difference from the previous reading enters a
 * 15-entry sliding window, and the window's average is compared with the threshold. Going above it
 * raises LO2On at once, going below raises LO2Off only after a hold-off count, and every other
 * frame returns null. Reset empties the window and the count but keeps the last reading and last
 * state, so the next difference still uses the earlier value.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Nexus
{
	/// <summary>
	/// Same scheme as the burner detector, applied to LanceO2 to raise LO2On and LO2Off.
	/// </summary>
	public sealed class ExecuteEventLance : ExecuteEvents
	{
		#region Member_Variables
		private int _lanceLock;
		private const int queueSize = 15;
		private Queue _lanceQueue;
		/// <summary>
		/// NaN until the first frame, so that frame queues a difference of 0 instead of the whole
		/// reading.
		/// </summary>
		private float _lastLanceValue;
		/// <summary>
		/// Starts at 0, so the first event after construction can only be LO2On.
		/// </summary>
		private int _lastLance;
		private float _lanceO2Threshold;
		#endregion


		#region Construction_Methods
		public ExecuteEventLance(DBWriterEventHandler dbWriterHandler, float lanceO2Threshold, bool systemIsAlert)
			: base(dbWriterHandler, systemIsAlert)
		{
            _lastLanceValue = float.NaN;
			_lanceO2Threshold = lanceO2Threshold;

			_lanceQueue = new Queue();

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
		public override void Reset()
		{
			_lanceQueue.Clear();

			_lanceLock = 0;
		}

		public override string ProcessEvent(Frame frame)
		{
			if (frame == null)
				throw new ArgumentNullException("frame");

			string nxEvent = null;
            int currLance = 0;

            while(_lanceQueue.Count < queueSize)
                _lanceQueue.Enqueue(0.0f);
			// Queues the per-frame change in LanceO2, and the zero padding above keeps the divisor
			// at queueSize.
			float currLanceValue = Convert.ToSingle(frame["LanceO2"], CultureInfo.InvariantCulture);
			_lanceQueue.Enqueue(float.IsNaN(_lastLanceValue) ? 0.0f : currLanceValue - _lastLanceValue);
			_lastLanceValue = Convert.ToSingle(
				frame["LanceO2"], CultureInfo.InvariantCulture);

			while (_lanceQueue.Count > queueSize)
				_lanceQueue.Dequeue();

            float avgLanceValue = 0.0f;
            foreach (float f in _lanceQueue)
                avgLanceValue += f;

			// After a reset, a steady rise of 3 per frame against threshold 2 averages 3k/15 after
			// k frames, so LO2On comes on the 11th frame (33/15 = 2.2).
			if ((avgLanceValue / _lanceQueue.Count) > _lanceO2Threshold)
            {
                currLance = 1;
                _lanceLock = 0;
            }
            else
            {
                // The off event is held back until more than queueSize consecutive frames fall
                // below the threshold, so brief dips are ignored.
                if (_lanceLock > queueSize)
                {
                    // Once the count passes queueSize it stops rising, so a long off period leaves
                    // it at 16.
                    currLance = 0;
                }
                else
                {
                    _lanceLock++;
                }
            }

			// An above-threshold frame during the hold-off matches _lastLance, so it raises
			// nothing and only clears the count.
			if (currLance != _lastLance && currLance == 1)
            {
                nxEvent = "LO2On";
                _lastLance = currLance;
                _lanceLock = 0;
            }
            else if (currLance != _lastLance && currLance == 0 && _lanceLock > queueSize)
            {
                nxEvent = "LO2Off";
                _lastLance = currLance;
                _lanceLock = 0;
            }

            return nxEvent;
		}

		#endregion

		#region Private_Methods
		#endregion
	}
}
