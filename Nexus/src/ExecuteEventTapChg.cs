/*
 * Reports "TapChg" when the active furnace, reactor or substation tap differs from the one last
 * seen. Each tap feeds its own ExecTapEvents instance. ProcessEvent compares that instance's
 * ActiveTap with a stored value, and -1 marks the value as not yet known. Reset clears only the
 * stored values, not the trackers.
 */
using System;
using System.Globalization;
namespace Nexus
{
    public class ExecuteEventTapChg : ExecuteEvents
    {
        public ExecuteEventTapChg(DBWriterEventHandler dbWriterHandler, bool systemIsAlert)
            : base(dbWriterHandler, systemIsAlert)
        {
            _tapFurnaceEvents = new ExecTapEvents();
            _tapReactorEvents = new ExecTapEvents();
            _tapSubstationEvents = new ExecTapEvents();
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
        public sealed override void Reset()
        {
            // With -1, the first tap seen after Reset is recorded without raising an event.
            _lastFurnaceTap = -1;
            _lastReactorTap = -1;
            _lastSubstationTap = -1;
        }
        public override string ProcessEvent(Frame frame)
        {
            if (frame == null) throw new ArgumentNullException("frame");
            bool result = false;

            // Convert.ToByte throws OverflowException for any tap value outside 0–255.
            int furnaceTap = Convert.ToByte(frame["FurnaceTap"], CultureInfo.InvariantCulture);
            int reactorTap = Convert.ToByte(frame["ReactorTap"], CultureInfo.InvariantCulture);
            int substationTap = Convert.ToByte(frame["SubstationTap"], CultureInfo.InvariantCulture);
            _tapFurnaceEvents.Process(furnaceTap);
            _tapReactorEvents.Process(reactorTap);
            _tapSubstationEvents.Process(substationTap);

            if (_tapFurnaceEvents.ActiveTap != _lastFurnaceTap)
            {
                // A change seen while the stored value is still -1 only records the tap.
                if (_lastFurnaceTap != -1) result = true;
                _lastFurnaceTap = _tapFurnaceEvents.ActiveTap;
            }

            if (_tapReactorEvents.ActiveTap != _lastReactorTap)
            {
                if (_lastReactorTap != -1) result = true;
                _lastReactorTap = _tapReactorEvents.ActiveTap;
            }

            if (_tapSubstationEvents.ActiveTap != _lastSubstationTap)
            {
                if (_lastSubstationTap != -1) result = true;
                _lastSubstationTap = _tapSubstationEvents.ActiveTap;
            }

            // One code covers any number of taps changing in the same frame.
            if (result) return "TapChg";
            return null;
        }
        private int _lastFurnaceTap;
        private int _lastReactorTap;
        private int _lastSubstationTap;
        private ExecTapEvents _tapFurnaceEvents;
        private ExecTapEvents _tapReactorEvents;
        private ExecTapEvents _tapSubstationEvents;
    }
}
