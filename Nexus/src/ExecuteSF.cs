using System;
using System.Globalization;

namespace Nexus
{
    /// <summary>
    /// Calculates Summation Harmonic blocks SF1, SF2 and SF3
    /// </summary>
    public class ExecuteSF : IExecute
    {
        /// <summary>
        /// Indicates if harmonics are included or not
        /// </summary>
        private bool _harmonicsIncluded = true;
        private bool _systemIsAlert = false;

        public ExecuteSF(bool enableHarmonicBlocks, bool systemIsAlert)
        {
            _harmonicsIncluded = enableHarmonicBlocks;
            _systemIsAlert = systemIsAlert;
        }

        /// <summary>
        /// Calculates Summation Harmonic for a given harmonic set of Nth harmonic blocks.
        /// </summary>
        /// <param name="frame">
        /// Contains all needed variables for this function.
        /// </param>
        public void Execute(Frame frame)
        {
            // Alert systems never produce SF values.
            if (_systemIsAlert)
                return;

            if (_harmonicsIncluded)
            {
                if (frame == null)
                    throw new ArgumentNullException("frame");

                double sumA = 0;
                double sumB = 0;
                double sumC = 0;

                if (!DigitArcValidator.Instance.IsDigitArc)
                {
                    // Each sum is weighted by harmonic order for orders 2 to 14. For example IHA2
                    // = 1 and IHA3 = 2 give 2×1 + 3×2 = 8.
                    for (int i = 2; i < 15; i++)
                    {
                        sumA = sumA + i * Convert.ToSingle(frame[string.Format(CultureInfo.InvariantCulture, "IHA{0}", i)], CultureInfo.InvariantCulture);
                        sumB = sumB + i * Convert.ToSingle(frame[string.Format(CultureInfo.InvariantCulture, "IHB{0}", i)], CultureInfo.InvariantCulture);
                        sumC = sumC + i * Convert.ToSingle(frame[string.Format(CultureInfo.InvariantCulture, "IHC{0}", i)], CultureInfo.InvariantCulture);
                    }

                    frame["SF1"] = Math.Round(sumA, 2);
                    frame["SF2"] = Math.Round(sumB, 2);
                    frame["SF3"] = Math.Round(sumC, 2);
                }
            }
        }
    }
}
