using System;
using System.Globalization;

namespace Nexus
{
    /// <summary>
    /// Class used gto determine the number of arc starts
    /// </summary>
    public class ExecuteArcStartCounter
    {
        /// <summary>
        /// Property to be able to store the current power
        /// </summary>
        private int currPower;
        /// <summary>
        /// Starts at 0, so if the very first frame is already above the threshold, it counts as a
        /// start.
        /// </summary>
        private int _lastPower;
        /// <summary>
        /// Counter property to be used to count the number of power on and power off
        /// </summary>
        private int _counter;
        /// <summary>
        /// Constructor for ArcStartcounter
        /// </summary>
        public ExecuteArcStartCounter()
        {
            Reset();
        }
        /// <summary>
        /// Method used to reset the counter
        /// </summary>
        public void Reset()
        {
            // Only the count is cleared. If the arc was on before the reset, it is not counted
            // again until the current drops and rises.
            _counter = 0;
        }
        /// <summary>
        /// Method used to execute logic for determining the number of arc starts
        /// </summary>
        /// <param name="f"></param>
        public void Execute(ref Frame f)
        {
            // Current
            float fAvgPriI = System.Convert.ToSingle(f["AvgPriI"], System.Globalization.CultureInfo.InvariantCulture);
            // The threshold is strict. A non-DigitArc machine needs more than 100, so exactly 100
            // reads as off; a DigitArc machine needs more than 5.
            if (!DigitArcValidator.Instance.IsDigitArc)
            {
                //limit is 100 if not digitarc
                if (fAvgPriI > 100)
                {
                    currPower = 1;
                }
                else
                {
                    currPower = 0;
                }
            }
            else
            {
                if (System.Convert.ToSingle(f["AvgPriI"], System.Globalization.CultureInfo.InvariantCulture) > 5)
                {
                    currPower = 1;
                }
                else
                {
                    currPower = 0;
                }
            }
            // A start is counted only on an off-to-on edge, so a run of frames above the threshold
            // adds one in total; the off branch just re-arms the edge.
            if (currPower != _lastPower && currPower == 1)
            {
                _counter = _counter + 1;
                _lastPower = currPower;
            }
            else if (currPower != _lastPower && currPower == 0)
            {
                _lastPower = currPower;
            }
            // Every frame is stamped with the running total, including frames with no new start.
            f["ArcStartCounter"] = _counter;
        }
    }
}
