/*
 * Reports the roof opening from the frame's RoofPosition value. Any nonzero value reads as closed
 * and zero reads as open. Only a change to open returns RoofO; a change to closed just updates the
 * remembered position.
 */
using System;
using System.Globalization;
namespace Nexus
{
	public sealed class ExecuteEventRoof : ExecuteEvents
	{
		#region Member_Variables
		private enum RoofPositions
		{
			Open = 0,
			Closed
		};
		private RoofPositions _lastRoofPosition;
		#endregion

		#region Construction_Methods
		public ExecuteEventRoof(DBWriterEventHandler dbWriterHandler, bool systemIsAlert)
			: base(dbWriterHandler, systemIsAlert)
		{
			// Starting at Open means no event until the roof has first been seen closed.
			_lastRoofPosition = RoofPositions.Open;

			this.Reset();
		}
		#endregion

		#region Public_Methods
		public override bool AutoReset
		{
			get { return false; }
		}
		public override bool ResetOnEOH
		{
			get { return false; }
		}

		public override void Reset()
		{
		}

		public override string ProcessEvent(Frame frame)
		{
			string nxEvent = null;
			// A null RoofPosition leaves this at Open, which reports RoofO if the roof was last
			// closed.
			RoofPositions currRoofPosition = RoofPositions.Open;

			if (frame == null)
				throw new ArgumentNullException("frame");

			// A value that fails to convert keeps the last position, so no event is raised; a
			// thread interrupt is rethrown instead.
			try
			{
				// there is a brief period (.1 seconds) on roof change, where the exception is thrown
				// because the roof is not reported as some state.
				if (frame["RoofPosition"] != null)
				{
					currRoofPosition = RoofPositions.Open;
					if (Convert.ToByte(frame["RoofPosition"], CultureInfo.InvariantCulture) != 0)
						currRoofPosition = RoofPositions.Closed;
				}
			}
			catch (System.Threading.ThreadInterruptedException)
			{
				throw;
			}
			catch
			{
				// using the last position
				currRoofPosition = _lastRoofPosition;
			}

			if (currRoofPosition != _lastRoofPosition)
			{
				if (currRoofPosition == RoofPositions.Open)
					nxEvent = "RoofO";

				_lastRoofPosition = currRoofPosition;
			}

			return nxEvent;
		}
		#endregion

		#region Private_Methods
		#endregion
	}
}
